using UnityEngine;
using MeldeMex;

#if PLATFORM_DESKTOP

namespace DawnOfMan
{
    public class Platform : Singleton<Platform>
    {
		public Platform()
		{
			initGameApi();
        }

        void initGameApi()
        {
            string[] indexNames = new string[3];
            indexNames[0] = "Profile";
            indexNames[1] = "Settings";
            indexNames[2] = "Saves";

            GameApiSteam.ParamsSteam paramsSteam = new GameApiSteam.ParamsSteam(indexNames);
            new GameApiSteam(paramsSteam);
        }
    }
}

#endif
