/*
 * Event arguments that carry an identifier string and an INavData payload, both fixed at
 * construction.
 */
using System;

namespace GalveTia.Sonar.Interfaces
{
	public class NavDataEventArgs:EventArgs
	{
		public string ID { get; private set; }
		public INavData Data { get; private set; }
		public NavDataEventArgs(string id,INavData n)
		{
			ID = id;
			Data = n;
		}

	}
}
