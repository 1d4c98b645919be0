/*
 * Sends restored special stock and recharge values from the server to the owning client as a
 * custom network message. Install hooks client start-up so a handler is registered on each client.
 * Each client is recorded in clients, which lets Read check where a message came from and lets
 * Uninstall unregister the handler.
 */
using RoR2;
using RoR2.Networking;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace VoidFiendAlternates
{
    internal static class SaveWire
    {
        public sealed class Packet : MessageBase
        {
            public uint User;
            public int Choice, Stock;
            public float Clock;
            /// <summary>
            /// Serialize and Deserialize must keep the same field order. User carries the target
            /// network user's netId value.
            /// </summary>
            public override void Serialize(NetworkWriter w) { w.Write(User); w.Write(Choice); w.Write(Stock); w.Write(Clock); }
            public override void Deserialize(NetworkReader r) { User = r.ReadUInt32(); Choice = r.ReadInt32(); Stock = r.ReadInt32(); Clock = r.ReadSingle(); }
        }
        const short Channel = 28291;
        /// <summary>
        /// Holds only the clients that received the handler. A client whose message id was already
        /// taken is never added.
        /// </summary>
        static readonly HashSet<NetworkClient> clients = new HashSet<NetworkClient>();
        internal static void Install() => NetworkManagerSystem.onStartClientGlobal += Client;

        internal static void Uninstall() 
        {
            NetworkManagerSystem.onStartClientGlobal -= Client;
            foreach (NetworkClient c in clients) if (c != null) c.UnregisterHandler(Channel);
            clients.Clear();
        }

        static void Client(NetworkClient c)
        {
            if (c.handlers.ContainsKey(Channel)) { Plugin.Warn("Save restore channel is occupied; remote special restore unavailable."); return; }
            c.RegisterHandler(Channel, Read);
            clients.Add(c);
        }

        static void Read(NetworkMessage m)
        {
            // On a host running the server, SaveBridge.Restore has already set these values, so
            // the message is ignored.
            if (NetworkServer.active) return;
            bool accepted = false;
            // Only messages arriving on a registered client's connection are read.
            foreach (NetworkClient client in clients) if (client.connection == m.conn) accepted = true;
            if (!accepted) return;
            Packet p = m.ReadMessage<Packet>();
            // Repeats the server's range checks. Values are applied only when the local user's
            // special is the same alternate choice, again clamped to stock and interval.
            if (p.Choice < 6 || p.Choice > 7 || p.Stock < 0 || p.Clock < 0 || float.IsNaN(p.Clock) || float.IsInfinity(p.Clock)) return;
            foreach (LocalUser u in LocalUserManager.readOnlyLocalUsersList)
            {
                NetworkUser n = u.currentNetworkUser;
                if (!n || n.netId.Value != p.User || !n.master) continue;
                CharacterBody b = n.master.GetBody();
                if (!b) continue;
                GenericSkill skill = b.skillLocator.special;
                AlternateSkillDef alt = skill.skillDef as AlternateSkillDef;
                if (alt && (int)alt.choice == p.Choice)
                {
                    skill.stock = Balance.ClampStock(p.Stock, skill.maxStock);
                    skill.rechargeStopwatch = Mathf.Min(p.Clock, skill.GetFinalRechargeInterval());
                }
            }
        }

        internal static void Send(NetworkUser user, int choice, int stock, float clock)
        {
            // Nothing is sent from a client or to a user without a client connection.
            if (NetworkServer.active && user.connectionToClient != null)
                user.connectionToClient.Send(Channel, new Packet { User = user.netId.Value, Choice = choice,
                    Stock = stock, Clock = clock });
        }
    }
}
