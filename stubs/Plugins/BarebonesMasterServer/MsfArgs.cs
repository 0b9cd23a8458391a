// Stand-in for Barebones' MsfArgs: values of "-msfX value" pairs, looked up in EngineHost.commandLineArgs on each read.
using System;
using UnityEngine;

namespace Barebones.MasterServer {
	public class MsfArgs {
		public MsfArgNames Names = new MsfArgNames();

		public string LoadScene { get { return this.ExtractValue(this.Names.LoadScene); } }
		public string MachineIp { get { return this.ExtractValue(this.Names.MachineIp); } }
		public int AssignedPort { get { return this.ExtractValueInt(this.Names.AssignedPort, -1); } }

		static string[] Current() {
			return EngineHost.commandLineArgs ?? new string[0];
		}

		public bool IsProvided(string argName) {
			return Array.IndexOf(Current(), argName) > -1;
		}

		string ExtractValue(string argName, string defaultValue = null) {
			string[] args = Current();
			int index = Array.IndexOf(args, argName);
			if (index < 0 || index + 1 >= args.Length) {
				return defaultValue;
			}
			return args[index + 1];
		}

		int ExtractValueInt(string argName, int defaultValue) {
			int value;
			return int.TryParse(this.ExtractValue(argName), out value) ? value : defaultValue;
		}
	}
}
