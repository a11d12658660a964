/*
 * Reads each parsed command-line parameter into read-only properties, matching names without
 * regard to case. PLA, ELA and PORT go through byte.Parse or uint.Parse, which throw on bad text.
 * A later duplicate overwrites an earlier one, and unknown names are ignored.
 */
using System;
using EXO.EXOintp;

class CommandLine {
	public byte Pla { get; private set; }
	public byte Ela { get; private set; }
	public uint Port { get; private set; }
	public String Path { get; private set; }
	public String CName { get; private set; }
	public String Dpac { get; private set; }

	public CommandLine(CmdLine cmdLine) {
		foreach (CmdLineParam param in cmdLine) {
		    var name = param.Name.ToUpperInvariant();
			switch (name) {
			case "PLA":
				Pla = byte.Parse(param.Arg);
				break;
			case "ELA":
				Ela = byte.Parse(param.Arg);
				break;
			case "PORT":
				Port = uint.Parse(param.Arg);
				break;
			case "PATH":
				Path = param.Arg;
				break;
			case "CNAME":
				CName = param.Arg;
				break;
			case "DPAC":
				Dpac = param.Arg;
				break;
			default:
				break;
			}
		}
	}
}
