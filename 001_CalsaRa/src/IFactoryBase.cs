/*
 * Marks the pools of pre-instantiated components (FactoryBase<T>), whatever their element type.
 */
public interface IFactoryBase
{
}
