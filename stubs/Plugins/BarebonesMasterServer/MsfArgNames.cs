// Stand-in for Barebones' MsfArgNames: the command-line names of the Msf arguments.
namespace Barebones.MasterServer {
	public class MsfArgNames {
		public string LoadScene { get { return "-msfLoadScene"; } }
		public string MachineIp { get { return "-msfMachineIp"; } }
		public string AssignedPort { get { return "-msfAssignedPort"; } }
	}
}
