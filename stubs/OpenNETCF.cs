// Stand-in for OpenNETCF.Desktop.Communication, a managed wrapper of rapi.dll that no registry
// serves. Only what the wait dialogs call: they make one RAPI and dispose of it before they talk
// to rapi.dll directly, so it holds nothing.
namespace OpenNETCF.Desktop.Communication
{
    public class RAPI : System.IDisposable
    {
        public void Dispose()
        {
        }
    }
}
