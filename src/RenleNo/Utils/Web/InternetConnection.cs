/*
 * Reports whether the machine has internet access by creating the COM object registered under the
 * given class id, casting it to NETWORKLIST.NetworkListManager and returning its
 * IsConnectedToInternet value.
 */
using System;
using System.Runtime.InteropServices;

namespace RenleNo.Utils.Web
{
    public class InternetConnection //http://stackoverflow.com/questions/2031824/what-is-the-best-way-to-check-for-internet-connectivity-using-net
    {
            public static bool CheckForInternetConnection() 
            { 
                var type = Marshal.GetTypeFromCLSID(new Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B")); 
                var manager = (NETWORKLIST.NetworkListManager)Activator.CreateInstance(type); 

                var internetConnection = manager.IsConnectedToInternet;

                return internetConnection;
            } 
        
    }

}
