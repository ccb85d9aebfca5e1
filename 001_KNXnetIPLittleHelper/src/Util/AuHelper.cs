/*
 * Reports whether the Windows account running this process holds the built-in Administrator role.
 */
using System.Security.Principal;

namespace KNXnetIPLittleHelper.Util
{
	public class AuHelper
	{
		public bool IsAdministrator()
		{
			WindowsIdentity identity = WindowsIdentity.GetCurrent();
			WindowsPrincipal principal = new WindowsPrincipal(identity);
			bool isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
			return isAdmin;
		}
	}
}
