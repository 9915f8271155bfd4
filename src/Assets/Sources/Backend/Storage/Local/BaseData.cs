/*
 * Base stored record; BaseDao compares its Id on load.
 */
namespace Sydenor.Backend.Storage
{
    public class BaseData
    {
        public int Id;
    }
}
