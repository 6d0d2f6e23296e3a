using BaseClasses;
using Wizcorp.Utils.Logger;

namespace Managers
{
	public class LogManager
	{
		public LogManager()
		{
			
		}

		public static void Msg(object msg)
		{
            #if (DEBUG)
            //Accessing settings is causing null pointer in case of a fresh installation and first run,
            //the first log message in this case is because of the settings from Unity game object.
            if (SettingsManager.instance != null)
            {
                if (!SettingsManager.instance.isDebugMode)
                {
                    return;
                }
            }
            
			Logger.Log(msg);
            #endif
		}
	}
}
