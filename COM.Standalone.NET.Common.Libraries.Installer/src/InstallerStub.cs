/*
 * Declares an empty public class with no members or behavior.
 */
namespace COM.Standalone.NET.Common.Libraries.Installer
{
    public class InstallerStub
    {


    }
}
