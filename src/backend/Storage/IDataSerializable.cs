/*
 * Converts an object to its data form of type T.
 */
namespace Sydenor.Backend.Storage
{
    public interface IDataSerializable<T>
    {
        T ToData();
    }
}
