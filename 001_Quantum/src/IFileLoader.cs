/*
 * Contract that FileLoader forwards Load calls to, returning a path's contents as bytes.
 */
namespace Quantum
{
    public interface IFileLoader
    {
        byte[] Load(string path);
    }
}
