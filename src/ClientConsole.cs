/*
 * Adds client-side commands on top of the base console. A command goes to the base handler first,
 * and only when that returns nothing is it split at its first space into a name and an argument
 * and matched here. The commands report the session's controller key, server address and game
 * session id, or show or request a change of this controller's color.
 */
using System;
using Network;
using Util;

public class ClientConsole : Console {
	protected NetworkClientSession clientSession;

	public ClientConsole(NetworkClientSession session) : base(session) {
		clientSession = session;

		// Cheat mode is on whenever the session has a non-empty access key.
		cheat = !string.IsNullOrEmpty(session.Arguments.AccessKey);
	}

	protected override string Prefix {
		get { return "c/"; }
	}

	protected override string _command(string cmd) {
		var output = base._command(cmd);
		if (!string.IsNullOrEmpty(output)) {
			return output;
		}

		string arg= string.Empty;

		// Only a space after the first character splits the text; with no space or a leading one,
		// the whole text stays the command and arg stays empty.
		int index = cmd.IndexOf(' ');
		if (index > 0) {
			arg = cmd.Substring(index + 1);
			cmd = cmd.Substring(0, index);
		}
		switch (cmd) {

			case "color":
				return ChangeColor(arg);
			case "color?":
				return ChangeColor("?");
			case "key?":
				return Key();
			case "serveraddress":
				return "Server address: " + clientSession.Client.ServerAddress;
			case "serverid":
				return "Server ID: " + clientSession.ConnectedServerGameSessionId;

			default:
				return string.Empty;
		}
	}

	string Key() {
		return "ControllerKey: " + clientSession.MyControllerKey;
	}

	string ChangeColor(string arg) {
		if (!clientSession.Controllers.ContainsKey(clientSession.MyControllerKey)) {
			return "Controllerkey not found";
		}

		if (arg == "?") {
			var color = (UnityEngine.Color32)clientSession.Controllers[clientSession.MyControllerKey].ControllerColor;
			return "Your color is [" + color.r + " " + color.g + " " + color.b + "]";
		}

		string[] parts = arg.Split(' ');
		if (parts.Length != 3) {
			return "Invalid arguments. Needs to be [R G B]";
		}
		byte r, g, b;
		if (!byte.TryParse(parts[0], out r)) {
			return "Invalid red component";
		}
		if (!byte.TryParse(parts[1], out g)) {
			return "Invalid green component";
		}
		if (!byte.TryParse(parts[2], out b)) {
			return "Invalid blue component";
		}
		// The bytes are summed as ints, so 200 + 200 + 200 gives 600 without wrapping before the
		// limit check.
		if (r + g + b > GameConstants.MaxAccumulatedColorComponentValue) {
			return "Accumulated color components may not exceed " + GameConstants.MaxAccumulatedColorComponentValue;
		}
		clientSession.Controllers[clientSession.MyControllerKey].RequestChangeColor(r, g, b);
		return "Color change requested: [" + r + " " + g + " " + b + "]";
	}

	protected override string ListCommands() {
		return base.ListCommands() + "key? - get controller key\ncolor - change color\nlocaladdress - Get local ip address\nserveraddress - Get server ip address\nserverid - Get server ID\n";
	}
}
