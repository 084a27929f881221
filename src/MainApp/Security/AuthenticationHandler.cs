/*
 * Names the login states; only FactoryTest is defined here.
 */
namespace Honeywell.SPMFlex.MainApp.Security
{
    public class AuthenticationHandler
    {
        public enum LoggedinState
        {
            FactoryTest
        }
    }
}
