/*
 * Before ZNet disconnects a peer, removes that peer's RPC from RpcHandlers.ValidatedPeers. Only
 * the server does this; on a client the prefix returns at once.
 */
using HarmonyLib;

namespace Warrior_Glory;
[HarmonyPatch(typeof(ZNet), "Disconnect")]
public static class RemoveDisconnectedPeerFromVerified
{
	private static void Prefix(ZNetPeer peer, ref ZNet __instance)
	{
		if (!__instance.IsServer())
		{
			return;
		}
		Warrior_GloryPlugin.Warrior_GloryLogger.LogInfo("Peer (" + peer.m_rpc.m_socket.GetHostName() + ") disconnected, removing from validated list");
		RpcHandlers.ValidatedPeers.Remove(peer.m_rpc);
	}
}
