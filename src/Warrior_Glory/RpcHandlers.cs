/*
 * Answers the mod-version RPC. A peer sending a different version string is disconnected: the
 * server logs it, and a client stores the message in ConnectionError. A server adds each matching
 * peer to ValidatedPeers.
 */
using System.Collections.Generic;

namespace Warrior_Glory;

public static class RpcHandlers
{
	/// <summary>
	/// The server's list of peers whose version matched. RemoveDisconnectedPeerFromVerified drops a
	/// peer from it on disconnect.
	/// </summary>
	public static readonly List<ZRpc> ValidatedPeers = new();

	public static void RPC_Warrior_Glory_Version(ZRpc rpc, ZPackage pkg)
	{
		string version = pkg.ReadString();
		Warrior_GloryPlugin.Warrior_GloryLogger.LogInfo("Version check, local: " + Warrior_GloryPlugin.ModVersion + ",  remote: " + version);
		// This is an exact ordinal comparison, so 1.0 and 1.0.0 count as different.
		if (version != Warrior_GloryPlugin.ModVersion)
		{
			if (ZNet.instance.IsServer())
			{
				Warrior_GloryPlugin.Warrior_GloryLogger.LogWarning("Peer (" + rpc.m_socket.GetHostName() + ") has incompatible version, disconnecting");
			}
			else
			{
				Warrior_GloryPlugin.ConnectionError = $"{Warrior_GloryPlugin.ModName} Installed: {Warrior_GloryPlugin.ModVersion}\n Needed: {version}";
			}
			ZNet.instance.Disconnect(ZNet.instance.GetPeer(rpc));
			return;
		}
		if (ZNet.instance.IsServer())
		{
			Warrior_GloryPlugin.Warrior_GloryLogger.LogInfo("Adding peer (" + rpc.m_socket.GetHostName() + ") to validated list");
			// There is no duplicate check, so a second matching call for the same rpc adds it
			// again.
			ValidatedPeers.Add(rpc);
		}
	}
}
