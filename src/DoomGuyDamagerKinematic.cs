/// <summary>
/// A DamagerRigidbody subclass that adds no members of its own.
/// </summary>
public class DoomGuyDamagerKinematic : DamagerRigidbody
{
}
