/*
 * WCF service contract with three operations that open a named window, start a call dialog for a
 * phone number, or exit the application, each returning a bool.
 */
using System.ServiceModel;

namespace AutoHotKeyLibrary
{
    [ServiceContract]
    // https://docs.microsoft.com/en-us/dotnet/framework/wcf/service-operations
    public interface IAutoHotKeyContract
    {
        [OperationContract]
        bool StartWindowByName(string windowName);
        [OperationContract]
        bool StartCallDialog(string phoneNumebr);

        [OperationContract]
        bool ExitAutoHotKeyMelnoDexApplication();
    }
}
