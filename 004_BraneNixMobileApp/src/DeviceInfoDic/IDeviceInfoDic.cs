/*
 * Declares a contract that returns device details as string key-value pairs.
 */
using System.Collections.Generic;

namespace DeviceInfoDic

    {
        public interface IDeviceInfoDic
        {
            Dictionary<string, string> GetDeviceInfo();
        }
    }
