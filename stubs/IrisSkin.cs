// Stand-in for Sunisoft IrisSkin, a commercial skinning library that no registry serves. Only the
// members that frmWait sets; it applies no skin and changes nothing on the form.
namespace Sunisoft.IrisSkin
{
    public class SkinEngine : System.ComponentModel.Component
    {
        public SkinEngine(System.ComponentModel.Component component)
        {
        }

        public string SerialNumber { get; set; }

        public string SkinFile { get; set; }
    }
}
