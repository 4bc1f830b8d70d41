/*
 * Reports whether the device currently has a network connection, using the cross-platform
 * Plugin.Connectivity library.
 */
using System;
using Plugin.Connectivity;

namespace Challenger
{
    public class ConnectionHelper
    {
        public static Boolean NetworkIsAvailable()
        {
            try
            {
                return CrossConnectivity.Current.IsConnected;
            }
            catch (Exception e1)
            {
                // Any failure is rethrown with the method name prefixed to the original message.
                throw new Exception(string.Format("Error in 'ConnectionHelper.NetworkIsAvailable()':{0}", e1.Message));
            }
        }
    }
}
