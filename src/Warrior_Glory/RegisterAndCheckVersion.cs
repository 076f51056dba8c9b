/*
 * Before ZNet handles each new connection, registers the version-check RPC handler on that peer
 * and sends this mod's version to it.
 */
using HarmonyLib;
using UnityEngine;

namespace Warrior_Glory;

[HarmonyPatch(typeof(ZNet), "OnNewConnection")]
public static class RegisterAndCheckVersion
{
	private static void Prefix(ZNetPeer peer, ref ZNet __instance) 
	{
		Warrior_GloryPlugin.Warrior_GloryLogger.LogDebug($"Registering version RPC handler");
		// Registered before the Invoke so that a version message from the peer already has a
		// handler.
		peer.m_rpc.Register<ZPackage>("Warrior_Glory_VersionCheck", RpcHandlers.RPC_Warrior_Glory_Version);
		Warrior_GloryPlugin.Warrior_GloryLogger.LogInfo($"Invoking version check");
		ZPackage zPackage = new ZPackage();
		zPackage.Write(Warrior_GloryPlugin.ModVersion);
		peer.m_rpc.Invoke("Warrior_Glory_VersionCheck", zPackage);
	}
}
