/*
 * Media Center add-in entry point: Launch wraps the host in an Application and runs GoToMenu,
 * which blocks until the player session ends.
 */
using System;
using System.Collections.Generic;
using HuluLauncher;
using Microsoft.MediaCenter.Hosting;

namespace HuluLauncher
{
	public class MyAddIn : IAddInModule, IAddInEntryPoint
	{
		public void Initialize(Dictionary<String, object> appInfo, Dictionary<String, object> entryPointInfo)
		{
		}

		public void Uninitialize()
		{
		}

		public void Launch(AddInHost host)
		{
            new Application(host).GoToMenu();
		}
	}

}
