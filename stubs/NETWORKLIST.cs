// Stand-in for the Windows Network List Manager interop library (NETWORKLIST): the one interface
// member that src/RenleNo/Utils/Web/InternetConnection.cs reads. The COM class behind it exists
// on Windows only.
namespace NETWORKLIST
{
    public interface NetworkListManager
    {
        bool IsConnectedToInternet { get; }
    }
}
