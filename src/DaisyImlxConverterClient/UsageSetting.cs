/*
 * Keeps the last result message and the source and destination paths as per-user settings, each
 * property reading and writing the settings store under its own name; assigned values are
 * persisted only when Save is called on the instance.
 */
using System.Configuration;

namespace DaisyImlxConverterClient
{
    public class UsageSetting : ApplicationSettingsBase
    {
        [UserScopedSetting()]
        public string Message {
            get {
                return (string)this["Message"];
            }
            set {
                this["Message"] = value;
            }
        }
        [UserScopedSetting()]
        public string SrcPath
        {
            get
            {
                return (string)this["SrcPath"];
            }
            set
            {
                this["SrcPath"] = value;
            }
        }
        [UserScopedSetting()]
        public string DstPath
        {
            get
            {
                return (string)this["DstPath"];
            }
            set
            {
                this["DstPath"] = value;
            }
        }
    }
}
