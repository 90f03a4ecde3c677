/*
 * Runs native analytics calls on one background thread. Callers post Message objects through
 * SendMessage, and the worker started by the first StartThread takes them from a blocking queue in
 * order and dispatches each by its Command to a _Helios or _Event wrapper method. Objects that
 * calls create go into a table keyed by an integer handle that the sender picked, so later
 * messages refer to them by that handle. StartThread has to hand over one native object for each
 * Helios message, in the same order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using _JalnoVo;


namespace JalnoVo
{
    /// <summary>
    /// The worker thread behind Helios, Event and User. It takes the queued messages in order and
    /// makes the native call each one stands for through the _JalnoVo wrappers, on the object its
    /// handle names, keeping the objects that calls return under the handles the caller chose.
    /// </summary>
    public static class HeliosT
    {
        /// <summary>
        /// Each value selects one case of Execute, and that case decides which Message fields are
        /// read. For example, PurchaseIap reads string1 and int1 on the Helios named by heliosId.
        /// </summary>
        public enum Command
        {
            Helios,
            ConfigureDevice,
            NewUser,
            FlushCache,
            NewEvent,
            GameLaunch,
            GameClose,
            MissionStart,
            MissionEnd,
            FtueStep,
            TutorialComplete,
            CollectEarnings,
            Purchase,
            PurchaseIap,
            AdvertisementReward,
            TapjoyReward,
            SupersonicReward,
            UserLevelup,
            CampaignProgression,
            UiView,
            UiClick,
            Progression,
            RecordEvent,
            AddIntParameter,
            AddStringParameter,
            AddTransaction,
            AddPurchase,
            AddScoreChange,
            AddPremiumCurrencyChange,
            AddRegularCurrencyChange,
        }

        /// <summary>
        /// The first three handles name the Helios, user and event the call is made on; the next
        /// three are the handles under which a new Helios, user or event is kept.
        /// </summary>
        public class Message
        {
            public readonly Command command;
            /// <summary>
            /// Handle 0 means no object, and Execute then leaves helios or ev null. A nonzero
            /// handle must already be in the table, or the lookup throws and the message is only
            /// logged.
            /// </summary>
            public readonly int heliosId, userId, eventId, newHeliosId, newUserId, newEventId;
            /// <summary>
            /// These are generic argument slots that each command reads in its own order.
            /// ConfigureDevice passes string1 to string5 plus boolValue, and only AddPurchase reads
            /// doubleValue.
            /// </summary>
            public readonly string string1, string2, string3, string4, string5;
            public readonly int int1, int2, int3, int4;
            public readonly double doubleValue;
            public readonly bool boolValue;

            /// <summary>
            /// Every argument after command is optional and defaults to 0, null or false, so a
            /// sender names only what its command reads. Example: new Message(Command.NewEvent,
            /// heliosId: 1, newEventId: 5, string1: "command") stores the new event under handle 5.
            /// </summary>
            public Message(Command command, int heliosId = 0, int userId = 0, int eventId = 0, int newHeliosId = 0, int newUserId = 0, int newEventId = 0,
                string string1 = null, string string2 = null, string string3 = null, string string4 = null, string string5 = null,
                int int1 = 0, int int2 = 0, int int3 = 0, int int4 = 0, double doubleValue = 0, bool boolValue = false)
            {
                this.command = command;
                this.heliosId = heliosId;
                this.userId = userId;
                this.eventId = eventId;
                this.newHeliosId = newHeliosId;
                this.newUserId = newUserId;
                this.newEventId = newEventId;
                this.string1 = string1;
                this.string2 = string2;
                this.string3 = string3;
                this.string4 = string4;
                this.string5 = string5;
                this.int1 = int1;
                this.int2 = int2;
                this.int3 = int3;
                this.int4 = int4;
                this.doubleValue = doubleValue;
                this.boolValue = boolValue;
            }
        }

        /// <summary>
        /// An unbounded thread-safe queue between any sending thread and the worker, so Add does
        /// not wait. It also serves as the lock object that guards creation of the worker.
        /// </summary>
        private static readonly BlockingCollection<Message> messages = new BlockingCollection<Message>();
        // The native objects handed to StartThread, taken in the same order as the Helios messages.
        private static readonly ConcurrentQueue<AndroidJavaObject> javaHelioses = new ConcurrentQueue<AndroidJavaObject>();
        /// <summary>
        /// A plain Dictionary, since only Execute on the worker thread touches it. Storing under a
        /// handle that is already used replaces the object held there.
        /// </summary>
        private static readonly Dictionary<int, object> objects = new Dictionary<int, object>();
        private static Thread worker;

        /// <summary>
        /// The native object is queued first, so it is in place for a Helios message that may
        /// already be waiting. Only the first call starts the worker; later calls just add another
        /// native object.
        /// </summary>
        public static void StartThread(AndroidJavaObject javaHelios)
        {
            javaHelioses.Enqueue(javaHelios);
            // The lock makes concurrent first calls create exactly one worker.
            lock (messages)
            {
                if (worker == null)
                {
                    // A background thread does not keep the process alive on exit.
                    worker = new Thread(Run) { IsBackground = true, Name = "HeliosT" };
                    worker.Start();
                }
            }
        }

        /// <summary>
        /// Returns at once, and the call runs later on the worker. A sender can therefore name a
        /// handle it has just chosen in its very next message.
        /// </summary>
        public static void SendMessage(Message message)
        {
            messages.Add(message);
        }

        private static void Run()
        {
            // Blocks while the queue is empty and yields messages in the order they were added.
            // The loop ends only when the collection is marked complete for adding.
            foreach (Message message in messages.GetConsumingEnumerable())
            {
                try
                {
                    // An exception from one message is logged with its command, and the worker
                    // goes on. Later messages that name a handle this message should have stored
                    // then fail their own lookup.
                    Execute(message);
                }
                catch (Exception e)
                {
                    Debug.Log("HeliosT " + message.command + " failed: " + e.Message);
                }
            }
        }

        private static void Execute(Message m)
        {
            // Both lookups run before the switch for every command. An unknown nonzero heliosId or
            // eventId therefore fails the message even if its command does not use that object.
            _Helios helios = m.heliosId != 0 ? (_Helios)objects[m.heliosId] : null;
            _Event ev = m.eventId != 0 ? (_Event)objects[m.eventId] : null;
            switch (m.command)
            {
                case Command.Helios:
                    AndroidJavaObject javaHelios;
                    // Pairs this message with the oldest native object handed to StartThread, so
                    // the nth Helios message wraps the nth object.
                    javaHelioses.TryDequeue(out javaHelios);
                    objects[m.newHeliosId] = new _Helios(javaHelios);
                    break;
                case Command.ConfigureDevice:
                    helios.configureDevice(m.string1, m.string2, m.string3, m.string4, m.string5, m.boolValue);
                    break;
                case Command.NewUser:
                    objects[m.newUserId] = helios.newUser(m.string1);
                    break;
                case Command.FlushCache:
                    helios.flushCache();
                    break;
                case Command.NewEvent:
                    objects[m.newEventId] = helios.newEvent(m.string1, m.string2);
                    break;
                case Command.GameLaunch:
                    helios.gameLaunch();
                    break;
                case Command.GameClose:
                    helios.gameClose();
                    break;
                case Command.MissionStart:
                    // Mission, tutorial, purchase, reward and UI commands each build an event and
                    // store it under newEventId. That event is recorded only by a later
                    // RecordEvent message that names the same handle.
                    objects[m.newEventId] = helios.missionStart(m.string1);
                    break;
                case Command.MissionEnd:
                    objects[m.newEventId] = helios.missionEnd(m.string1);
                    break;
                case Command.FtueStep:
                    objects[m.newEventId] = helios.ftueStep(m.string1);
                    break;
                case Command.TutorialComplete:
                    objects[m.newEventId] = helios.tutorialComplete(m.string1);
                    break;
                case Command.CollectEarnings:
                    objects[m.newEventId] = helios.collectEarnings(m.string1);
                    break;
                case Command.Purchase:
                    objects[m.newEventId] = helios.purchase(m.string1);
                    break;
                case Command.PurchaseIap:
                    objects[m.newEventId] = helios.purchaseIap(m.string1, m.int1);
                    break;
                case Command.AdvertisementReward:
                    objects[m.newEventId] = helios.advertisementReward(m.string1, m.string2);
                    break;
                case Command.TapjoyReward:
                    objects[m.newEventId] = helios.tapjoyReward(m.string1, m.int1);
                    break;
                case Command.SupersonicReward:
                    objects[m.newEventId] = helios.supersonicReward(m.string1, m.int1);
                    break;
                case Command.UserLevelup:
                    objects[m.newEventId] = helios.userLevelUp(m.int1, m.int2);
                    break;
                case Command.CampaignProgression:
                    objects[m.newEventId] = helios.campaignProgression(m.string1, m.int1);
                    break;
                case Command.UiView:
                    objects[m.newEventId] = helios.uiView(m.string1);
                    break;
                case Command.UiClick:
                    objects[m.newEventId] = helios.uiClick(m.string1, m.string2);
                    break;
                case Command.Progression:
                    objects[m.newEventId] = helios.progression(m.string1, m.string2, m.int1, m.int2, m.int3);
                    break;
                case Command.RecordEvent:
                    // Parameters reach an event only if their messages were queued before its
                    // RecordEvent, since the queue keeps order.
                    ev.record();
                    break;
                case Command.AddIntParameter:
                    ev.addParameter(m.string1, m.int1);
                    break;
                case Command.AddStringParameter:
                    ev.addParameter(m.string1, m.string2);
                    break;
                case Command.AddTransaction:
                    ev.addTransaction(m.string1, m.string2, m.int1, m.int2);
                    break;
                case Command.AddPurchase:
                    ev.addPurchase(m.string1, m.doubleValue, m.string2);
                    break;
                case Command.AddScoreChange:
                    ev.addScoreChange(m.int1, m.int2);
                    break;
                case Command.AddPremiumCurrencyChange:
                    ev.addPremiumCurrencyChange(m.int1, m.int2);
                    break;
                case Command.AddRegularCurrencyChange:
                    ev.addRegularCurrencyChange(m.int1, m.int2);
                    break;
            }
        }
    }

    /// <summary>
    /// Holds only the handle of a native user that the worker thread keeps.
    /// </summary>
    public class User
    {
        /// <summary>
        /// The handle under which the worker keeps the native user; -1 holds only until the
        /// constructor assigns it.
        /// </summary>
        readonly int objectId = -1;

        public User(int objectId)
        {
            this.objectId = objectId;
        }
    }
}
