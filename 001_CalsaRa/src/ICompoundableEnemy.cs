/*
 * An enemy whose body is built of compounds (Enemy, Rot, FishStick, HornetMother, the mouths):
 * what a compound body part needs of its owner, as for any ICompoundable.
 */
public interface ICompoundableEnemy : ICompoundable
{
}
