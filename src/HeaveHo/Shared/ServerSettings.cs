using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace HeaveHo.Shared
{
    /// <summary>
    /// Settings a multiplayer group must agree on. The server sends its values to every client; a
    /// client uses them while connected, without writing them into the player's own file, and gets
    /// the player's own values back when it leaves.
    /// </summary>
    internal class ServerSettings
    {
        private readonly string _rpcName;
        private readonly ConfigFile _config;
        private readonly ManualLogSource _log;

        // The synced entries, by section and key, as the server's package names them.
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        // Client side, while the server's values are in force: the player's own values and the server's.
        private readonly Dictionary<ConfigEntryBase, string> _own = new Dictionary<ConfigEntryBase, string>();
        private readonly Dictionary<ConfigEntryBase, string> _server = new Dictionary<ConfigEntryBase, string>();
        // Server side: the peers that already have the current values.
        private readonly HashSet<long> _sent = new HashSet<long>();
        private readonly List<Piece> _pieces = new List<Piece>();

        private ZRoutedRpc _rpc;
        private ZNet _net;
        private long _from;          // the server whose values are in force; 0: none
        private bool _looked;        // Update has run once
        private bool _saveOnSet;     // the file's own SaveOnConfigSet, switched off while connected
        private bool _applying;      // our own sets, which are not the player's edits
        private bool _dirty;         // a synced value changed; the server sends again
        private bool _disposed;

        public ServerSettings(string guid, ConfigFile config, ManualLogSource log)
        {
            _rpcName = guid + ".settings";
            _config = config;
            _log = log;
            // One hook on the file sees every edit: synced ones to send or to keep as the player's
            // own, and the others to save while saving on set is off.
            _config.SettingChanged += OnChanged;
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, description, null);

        /// <summary>Bound on the plug-in's own file, so it is in the file like any setting.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description, AcceptableValueBase range)
        {
            var entry = _config.Bind(section, key, defaultValue, new ConfigDescription(description, range));
            _entries[entry.Definition] = entry;
            return entry;
        }

        /// <summary>A piece that only works with the mod on the server too.</summary>
        public void NeedsServer(GameObject prefab)
        {
            var piece = prefab != null ? prefab.GetComponent<Piece>() : null;
            if (piece == null) return;
            if (!_pieces.Contains(piece)) _pieces.Add(piece);
            UpdatePieces(ZNet.instance);
        }

        /// <summary>Once a frame: the network comes and goes between worlds, and there are no
        /// events for a peer joining or for leaving a server, so both are noticed here.</summary>
        public void Update()
        {
            if (_disposed) return;
            // ZRoutedRpc.instance is new in every world; a handler is registered on each one once.
            var rpc = ZRoutedRpc.instance;
            if (rpc != null && rpc != _rpc)
            {
                rpc.Register<ZPackage>(_rpcName, OnSettings);
                _rpc = rpc;
            }

            var net = ZNet.instance;
            if (_from != 0 && !(net != null && net == _net && !net.IsServer() && net.GetServerPeer()?.m_uid == _from))
                Restore();

            if (net != null && net.IsServer()) SendToPeers(net);
            // Made while already connected (the plug-in reloaded), this missed the server's send to
            // a new peer, so it asks for the values.
            var server = !_looked && net != null ? net.GetServerPeer() : null;
            if (server != null) ZRoutedRpc.instance?.InvokeRoutedRPC(server.m_uid, _rpcName, new ZPackage());
            _looked = true;
            UpdatePieces(net);
        }

        /// <summary>Unhooks and gives the player's own values back: nothing updates this any more.</summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            _config.SettingChanged -= OnChanged;
            if (_from != 0) Restore();
            foreach (var piece in _pieces)
                if (piece != null) piece.m_enabled = true;
            _pieces.Clear();
        }

        // Out of the build menu only on a client connected to a server that sent nothing (no mod there).
        private void UpdatePieces(ZNet net)
        {
            bool wanted = net == null || net.IsServer() || net.GetServerPeer() == null || _from != 0;
            _pieces.RemoveAll(p => p == null);
            foreach (var piece in _pieces) piece.m_enabled = wanted;
        }

        private void SendToPeers(ZNet net)
        {
            var peers = net.GetPeers();
            // A peer that left and comes back is a new connection and gets the values again.
            _sent.RemoveWhere(uid => !peers.Exists(p => p.m_uid == uid));
            ZPackage package = null;
            foreach (var peer in peers)
            {
                if (!_dirty && _sent.Contains(peer.m_uid)) continue;
                package ??= Pack();
                ZRoutedRpc.instance?.InvokeRoutedRPC(peer.m_uid, _rpcName, package);
                _sent.Add(peer.m_uid);
            }
            _dirty = false;
        }

        private ZPackage Pack()
        {
            var package = new ZPackage();
            package.Write(_entries.Count);
            foreach (var entry in _entries.Values)
            {
                package.Write(entry.Definition.Section);
                package.Write(entry.Definition.Key);
                package.Write(entry.GetSerializedValue());
            }
            return package;
        }

        /// <summary>Client side: the server's values replace the entries' values, so each entry's
        /// SettingChanged fires and the plug-in re-applies them.</summary>
        private void OnSettings(long sender, ZPackage package)
        {
            var net = ZNet.instance;
            if (_disposed || net == null) return;
            // To a server, a package from a client asks for the values: it gets them next Update.
            if (net.IsServer())
            {
                _sent.Remove(sender);
                return;
            }
            // Only the server speaks for the group.
            if (net.GetServerPeer()?.m_uid != sender) return;
            if (_from != 0 && (net != _net || _from != sender)) Restore();
            if (_from == 0)
            {
                // No save may write the server's values, so saving on set stays off while they are
                // in force; the player's edits meanwhile are saved by SaveOwn.
                _saveOnSet = _config.SaveOnConfigSet;
                _config.SaveOnConfigSet = false;
            }
            _net = net;
            _from = sender;

            int count = package.ReadInt();
            for (int i = 0; i < count; i++)
            {
                var definition = new ConfigDefinition(package.ReadString(), package.ReadString());
                string value = package.ReadString();
                // A setting this version of the mod lacks is skipped.
                if (!_entries.TryGetValue(definition, out var entry)) continue;
                if (!_own.ContainsKey(entry)) _own[entry] = entry.GetSerializedValue();
                _server[entry] = value;
                Set(entry, value);
            }
            _log.LogInfo($"Using the server's settings ({count})");
        }

        /// <summary>Puts the player's own values back when leaving a server, firing SettingChanged
        /// so the plug-in re-applies them. They are what the file holds, so nothing is saved.</summary>
        private void Restore()
        {
            foreach (var pair in _own) Set(pair.Key, pair.Value);
            _config.SaveOnConfigSet = _saveOnSet;
            _own.Clear();
            _server.Clear();
            _from = 0;
            _net = null;
            _log.LogInfo("Left the server: own settings are back");
        }

        private void OnChanged(object sender, SettingChangedEventArgs e)
        {
            if (_applying) return;
            var entry = e.ChangedSetting;
            bool synced = _entries.TryGetValue(entry.Definition, out var mine) && mine == entry;
            if (synced) _dirty = true;
            if (_from == 0) return;

            // The player's own edit while connected: kept as theirs (in the file, and back after
            // leaving), but the server's value stays in force.
            if (synced && _server.TryGetValue(entry, out var value))
            {
                _own[entry] = entry.GetSerializedValue();
                Set(entry, value);
            }
            if (_saveOnSet) SaveOwn();
        }

        private void Set(ConfigEntryBase entry, string value)
        {
            _applying = true;
            try
            {
                entry.SetSerializedValue(value);
            }
            catch (Exception ex)
            {
                // A handler that throws must not leave the other settings unapplied.
                _log.LogWarning($"Applying {entry.Definition}: {ex.Message}");
            }
            finally
            {
                _applying = false;
            }
        }

        /// <summary>Saves while the server's values are in force: the file is written as usual,
        /// then each synced line gets the player's own value back.</summary>
        private void SaveOwn()
        {
            _config.Save();
            string path = _config.ConfigFilePath;
            string[] lines = File.ReadAllLines(path);
            string section = "";
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                    continue;
                }
                int eq = line.IndexOf('=');
                if (line.StartsWith("#") || eq < 0) continue;
                var definition = new ConfigDefinition(section, line.Substring(0, eq).Trim());
                if (_entries.TryGetValue(definition, out var entry) && _own.TryGetValue(entry, out var own))
                    lines[i] = definition.Key + " = " + own;
            }
            File.WriteAllText(path, string.Join("\n", lines) + "\n");
        }
    }
}
