// Stand-in for Il2CppInterop's base of the game's objects.
namespace Il2CppInterop.Runtime.InteropTypes;

public class Il2CppObjectBase
{
    public T TryCast<T>() where T : Il2CppObjectBase => this as T;
}
