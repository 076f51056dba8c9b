using HarmonyLib;

namespace Warrior_Glory;

[HarmonyPatch(typeof(ZNet), "RPC_PeerInfo")]
public static class RefuseUnvalidatedPeer
{
	/// <summary>
	/// A client sends its version before its peer info, so a client that is not validated by now
	/// runs without this plugin or with another version of it. The server refuses it before it is
	/// taken in as a connected peer.
	/// </summary>
	private static bool Prefix(ZRpc rpc, ref ZNet __instance)
	{
		if (!__instance.IsServer() || RpcHandlers.ValidatedPeers.Contains(rpc))
		{
			return true;
		}
		Warrior_GloryPlugin.Warrior_GloryLogger.LogWarning("Peer (" + rpc.m_socket.GetHostName() + ") has not validated its version, disconnecting");
		rpc.Invoke("Error", (int)ZNet.ConnectionStatus.ErrorVersion);
		__instance.Disconnect(__instance.GetPeer(rpc));
		return false;
	}
}
