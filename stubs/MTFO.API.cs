// Stand-in for the mod library MTFO.API: the rundown's custom data folder, set by whoever starts the game.
namespace MTFO.API;

public static class MTFOPathAPI
{
    public static string CustomPath { get; set; }
    public static bool HasCustomPath => !string.IsNullOrEmpty(CustomPath);
}
