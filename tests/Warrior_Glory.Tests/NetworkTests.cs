/*
 * Tests the Warrior_Glory version handshake between ZNet instances joined by linked peers. The
 * server admits a peer only after the version check; mismatches close the socket and fill the
 * shared ConnectionError text. A leaving client is pruned by the server's Update, and the
 * connect-error panel shows that text. RpcHandlers.ValidatedPeers and ConnectionError are static,
 * so each test clears them in a finally.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Xunit;

namespace Warrior_Glory.Tests;

[Collection("Game")]
public class NetworkTests
{
    private static ZNet NewZNet(bool server)
    {
        // Keeps the global ZNet.instance as it was before creating the component, so the test
        // servers and clients never stay as the game's instance.
        ZNet previous = ZNet.instance;
        ZNet znet = new GameObject(server ? "_ZNetServer" : "_ZNetClient").AddComponent<ZNet>();
        znet.m_isServer = server;
        ZNet.instance = previous;
        return znet;
    }

    /// <summary>
    /// Builds the single-string package that the version check RPC carries.
    /// </summary>
    private static ZPackage Version(string version)
    {
        var pkg = new ZPackage();
        pkg.Write(version);
        return pkg;
    }

    /// <summary>A server and a client of this build, connected on both sides.</summary>
    private static (ZNet server, ZNet client, ZNetPeer onServer, ZNetPeer onClient) Connected()
    {
        ZNet server = NewZNet(true), client = NewZNet(false);
        var (onServer, onClient) = ZNet.Link("server", "client");
        // Each side's OnNewConnection starts the exchange, so by return both sides have run the
        // handshake.
        server.OnNewConnection(onServer);
        client.OnNewConnection(onClient);
        return (server, client, onServer, onClient);
    }

    [Fact]
    public void Handshake_SameVersionIsValidatedAndAdmitted_AnotherVersionOrNoneIsRefused()
    {
        var (server, client, onServer, onClient) = Connected();
        Assert.Contains(onServer.m_rpc, RpcHandlers.ValidatedPeers);
        // An admitted peer has a non-zero uid; the session ID here comes from the client's
        // PeerInfo.
        Assert.Equal(ZDOMan.GetSessionID(), onServer.m_uid);
        Assert.Empty(Warrior_GloryPlugin.ConnectionError);

        // A client without the plug-in sends its peer info but no version: it gets the version
        // error and is dropped before it is admitted.
        var sent = new List<(string method, object[] args)>();
        // A peer whose outgoing RPCs are only recorded in sent, so the test can see the Error the
        // server sends back.
        ZNetPeer bareOnServer = ZNet.Connect("bare", (method, args) => sent.Add((method, args)));
        server.OnNewConnection(bareOnServer);
        var info = new ZPackage();
        info.Write(7L);
        // The PeerInfo carries only a long and no version check came first, so the server must
        // refuse it.
        bareOnServer.m_rpc.Receive("PeerInfo", new object[] { info.GetArray() });
        Assert.Contains(sent, m => m.method == "Error" && (int)m.args[0] == (int)ZNet.ConnectionStatus.ErrorVersion);
        // A uid of 0 shows the peer was never admitted.
        Assert.Equal(0, bareOnServer.m_uid);
        Assert.DoesNotContain(bareOnServer, server.GetPeers());
        Assert.False(bareOnServer.m_rpc.m_socket.IsConnected());

        // A client of another build: the server drops it and does not list it.
        var (otherOnServer, otherOnClient) = ZNet.Link("server", "other");
        server.OnNewConnection(otherOnServer);
        // The other build answers with 0.9.0, which must not match this build's version.
        otherOnClient.m_rpc.Invoke("Warrior_Glory_VersionCheck", Version("0.9.0"));
        Assert.DoesNotContain(otherOnServer.m_rpc, RpcHandlers.ValidatedPeers);
        Assert.DoesNotContain(otherOnServer, server.GetPeers());

        // A server of another build: the client names both versions and disconnects.
        ZNet ourClient = NewZNet(false);
        var (onOldServer, onOurClient) = ZNet.Link("old", "ours");
        ourClient.OnNewConnection(onOurClient);
        onOldServer.m_rpc.Invoke("Warrior_Glory_VersionCheck", Version("0.9.0"));
        try
        {
            // The message names both this build's version and the server's 0.9.0.
            Assert.Contains(Warrior_GloryPlugin.ModVersion, Warrior_GloryPlugin.ConnectionError);
            Assert.Contains("0.9.0", Warrior_GloryPlugin.ConnectionError);
            Assert.Empty(ourClient.GetPeers());
            Assert.False(onOurClient.m_rpc.m_socket.IsConnected());
        }
        finally
        {
            // Disconnecting the first client and running the server's Update removes the first
            // pair.
            client.Disconnect(onClient);
            server.Update();
            Warrior_GloryPlugin.ConnectionError = "";
            RpcHandlers.ValidatedPeers.Clear();
        }
    }

    [Fact]
    public void Disconnect_ALeavingClientIsRemovedByTheServersUpdate_OnTheServerOnly()
    {
        var (server, client, onServer, onClient) = Connected();
        // The client's own RPC is added by hand to show that the client side does not prune the
        // list.
        RpcHandlers.ValidatedPeers.Add(onClient.m_rpc);
        try
        {
            client.Disconnect(onClient);
            // Disconnecting on the client leaves the list alone; only the server's Update removes
            // the peer.
            Assert.Contains(onClient.m_rpc, RpcHandlers.ValidatedPeers);
            server.Update();
            Assert.DoesNotContain(onServer.m_rpc, RpcHandlers.ValidatedPeers);
            Assert.Empty(server.GetPeers());
        }
        finally
        {
            RpcHandlers.ValidatedPeers.Clear();
        }
    }

    [Fact]
    public void ConnectError_AppendsTheErrorOnlyWhileThePanelIsShown()
    {
        GameObject ui = new("_ConnectUI");
        // The object is inactive before AddComponent, so Unity does not run FejdStartup's Awake.
        ui.SetActive(false);
        FejdStartup startup = ui.AddComponent<FejdStartup>();
        startup.m_connectionFailedPanel = new GameObject("panel");
        startup.m_connectionFailedPanel.SetActive(false);
        startup.m_connectionFailedError = startup.m_connectionFailedPanel.AddComponent<TextMeshProUGUI>();
        startup.m_connectionFailedError.text = "before";
        Warrior_GloryPlugin.ConnectionError = "Warrior_Glory Installed: 1.1.0\n Needed: 0.9.0";
        try
        {
            startup.ShowConnectError(ZNet.ConnectionStatus.Connected);
            // Any status other than ErrorVersion leaves the panel text as it was.
            Assert.Equal("before", startup.m_connectionFailedError.text);

            startup.ShowConnectError(ZNet.ConnectionStatus.ErrorVersion);
            // The version error is appended after the localized token on a new line, and auto-size
            // font limits of 15 to 25 are set for the longer text.
            Assert.Equal("$error_incompatibleversion\n" + Warrior_GloryPlugin.ConnectionError, startup.m_connectionFailedError.text);
            Assert.Equal(15f, startup.m_connectionFailedError.fontSizeMin);
            Assert.Equal(25f, startup.m_connectionFailedError.fontSizeMax);
        }
        finally
        {
            Warrior_GloryPlugin.ConnectionError = "";
        }
    }
}
