// Stand-in for SharePoint's SPSecurity (in-memory farm): elevation has no meaning here, so the code is just run.
namespace Microsoft.SharePoint
{
    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            secureCode();
        }
    }
}
