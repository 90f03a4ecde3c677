/*
 * Sends analytics calls from Unity on Android as numbered messages rather than as direct Java
 * calls. Helios creates the Java tracker object once and hands it to HeliosT.StartThread. After
 * that, every method only builds a HeliosT.Message (a command, six integer slots, then strings and
 * numeric payload) and passes it to HeliosT.SendMessage. Events and users are never returned from
 * Java. Instead Helios draws a number from a shared counter, sends it with the creating command,
 * and wraps it in an Event or User so later calls can name that object by number. No method reads
 * a result from SendMessage.
 */
using System;
using UnityEngine;


namespace JalnoVo
{
    /// <summary>
    /// Client-side handle for an event that exists here only as a reference number; it stores no
    /// event data. Each add method sends one message tagged with that number in the third integer
    /// slot and returns this, so calls chain. For example, newEvent(...).addParameter("a",
    /// 1).record() sends NewEvent, AddIntParameter and RecordEvent in that order.
    /// </summary>
    public class Event
    {
        /// <summary>
        /// Reference number drawn from Helios.getUniqueValue. The -1 initializer is always
        /// overwritten by the constructor.
        /// </summary>
        readonly int objectId = -1;

        public Event(int objectId)
        {
            this.objectId = objectId;
        }

        public void record()
        {
            // Carries only the reference number; any parameters went out earlier in separate
            // messages with the same number.
            HeliosT.SendMessage(new HeliosT.Message(HeliosT.Command.RecordEvent, 0, 0, objectId));
        }

        #region iOS Dummy Code
        //Dummy code for iOS

        public void setIosIndex(int iIndex) { Debug.Log("iOS Index not supported for Android."); }
        /// <summary>
        /// Neither iOS method stores or reads an index: the setter discards its argument and the
        /// getter returns -1 after logging.
        /// </summary>
        public int getIosIndex() { Debug.Log("iOS Index not supported for Android."); return -1; }
        #endregion iOS Dummy Code

        public Event addParameter(string name, int value)
        {
            // The int value goes in the first numeric slot after the five string slots; the four
            // unused string slots are null.
            HeliosT.SendMessage(new HeliosT.Message(HeliosT.Command.AddIntParameter, 0, 0, objectId, 0, 0, 0, name, null, null, null, null, value));
            return this;
        }
        public Event addParameter(string name, string value)
        {
            // The name and value take the first two string slots; no numeric payload is sent.
            HeliosT.SendMessage(new HeliosT.Message(HeliosT.Command.AddStringParameter, 0, 0, objectId, 0, 0, 0, name, value));
            return this;
        }
        public Event addTransaction(string type, string name, int delta, int balance)
        {
            // type and name fill the first two string slots, and delta and balance fill the first
            // two numeric slots.
            HeliosT.SendMessage(new HeliosT.Message(HeliosT.Command.AddTransaction, 0, 0, objectId, 0, 0, 0, type, name, null, null, null, delta, balance));
            return this;
        }
        public Event addPurchase(string bundle, double revenue, string currency)
        {
            // The four int.MinValue fillers occupy the integer slots so that revenue lands in the
            // double slot that follows. currency is the second string, after bundle.
            HeliosT.SendMessage(new HeliosT.Message(HeliosT.Command.AddPurchase, 0, 0, objectId, 0, 0, 0, bundle, currency, null, null, null, int.MinValue, int.MinValue, int.MinValue, int.MinValue, revenue));
            return this;
        }
        public Event addScoreChange(int delta, int newBalance)
        {
            // No strings are sent; delta and newBalance take the first two numeric slots. The two
            // currency methods below use the same layout and differ only in the command.
            HeliosT.SendMessage(new HeliosT.Message(HeliosT.Command.AddScoreChange, 0, 0, objectId, 0, 0, 0, null, null, null, null, null, delta, newBalance));
            return this;
        }
        public Event addPremiumCurrencyChange(int delta, int newBalance)
        {
            HeliosT.SendMessage(new HeliosT.Message(HeliosT.Command.AddPremiumCurrencyChange, 0, 0, objectId, 0, 0, 0, null, null, null, null, null, delta, newBalance));
            return this;
        }
        public Event addRegularCurrencyChange(int delta, int newBalance)
        {
            HeliosT.SendMessage(new HeliosT.Message(HeliosT.Command.AddRegularCurrencyChange, 0, 0, objectId, 0, 0, 0, null, null, null, null, null, delta, newBalance));
            return this;
        }
    }

    /// <summary>
    /// Owns one tracker reference number and turns each tracking call into a message. Methods that
    /// start a user or an event first allocate a fresh number and then return a handle built from
    /// it.
    /// </summary>
    public class Helios
    {
        /// <summary>
        /// Static, so one sequence is shared by every Helios instance. Numbers for trackers, users
        /// and events therefore do not repeat between them until the counter goes negative.
        /// </summary>
        private static int uniqueValue = 0;
        /// <summary>
        /// Pre-increments, so the first value returned is 1 and 0 is never returned. If the counter
        /// is negative it is reset to 0 first, and that call returns 1; otherwise 5 becomes 6.
        /// </summary>
        private int getUniqueValue()
        {
            if (0 > uniqueValue)
            {
                uniqueValue = 0;
            }
            return ++uniqueValue;
        }

        /// <summary>
        /// Reference for this tracker. The constructor sends it in the fourth integer slot with the
        /// Helios command, and every later tracker message carries it in the first slot.
        /// </summary>
        readonly int objectId = -1;

        public Helios(string appId, string apiKey)
        {
            // Takes the application context from Unity's current activity; a null context is only
            // logged and construction continues.
            AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject context = activity.Call<AndroidJavaObject>("getApplicationContext");
            if (context == null)
            {
                Debug.Log("Context is null");
            }
            // The Java object is created and handed over before any message is sent. The number is
            // drawn only after that, so the Helios message below is the first to carry this
            // tracker's number.
            HeliosT.StartThread(new AndroidJavaObject("com.mirorex.libjalnovo.Helios", appId, apiKey, context));
            objectId = getUniqueValue();
            HeliosT.SendMessage(new HeliosT.Message(HeliosT.Command.Helios, 0, 0, 0, objectId, 0, 0, appId, apiKey));

        }

        /// <summary>
        /// Unless skipDeviceInfo is true, each null or empty field among the first four is filled
        /// from SystemInfo, or with the literal "Android" for the vendor; deviceAdId is never
        /// filled. With skipDeviceInfo true, all values go out as passed, nulls included. For
        /// example, configureDevice() sends the device's unique id, model and OS string, "Android",
        /// a null ad id and false.
        /// </summary>
        public void configureDevice(string deviceId = null, string deviceModel = null, string deviceVersion = null, string deviceVendorId = null, string deviceAdId = null, bool adTrackingEnabled = false, bool skipDeviceInfo = false)
        {
            if (!skipDeviceInfo)
            {
                if (string.IsNullOrEmpty(deviceId))
                {
                    deviceId = SystemInfo.deviceUniqueIdentifier;
                }
                if (string.IsNullOrEmpty(deviceModel))
                {
                    deviceModel = SystemInfo.deviceModel;
                }
                if (string.IsNullOrEmpty(deviceVersion))
                {
                    deviceVersion = SystemInfo.operatingSystem;
                }
                if (string.IsNullOrEmpty(deviceVendorId))
                {
                    deviceVendorId = "Android";
                }
            }
            // Four int.MinValue fillers and double.MinValue pad the numeric slots so that
            // adTrackingEnabled reaches the trailing bool slot.
            HeliosT.SendMessage(new HeliosT.Message(HeliosT.Command.ConfigureDevice, objectId, 0, 0, 0, 0, 0, deviceId, deviceModel, deviceVersion, deviceVendorId, deviceAdId, int.MinValue, int.MinValue, int.MinValue, int.MinValue, double.MinValue, adTrackingEnabled));
        }

        /// <summary>
        /// The message carries this tracker's number in the first slot and the new user's number in
        /// the fifth; the returned User holds only the latter.
        /// </summary>
        public User newUser(string userId)
        {
            int newUserReference = getUniqueValue();
            HeliosT.SendMessage(new HeliosT.Message(HeliosT.Command.NewUser, objectId, 0, 0, 0, newUserReference, 0, userId));
            return new User(newUserReference);
        }

        /// <summary>
        /// Returns null after logging. No message reports a user back, so there is no number to
        /// wrap.
        /// </summary>
        public User getCurrentUser()
        {
            Debug.Log("getCurrentUser() Not supported through multi-threading.");
            return null;
        }

        public void flushCache()
        {
            HeliosT.SendMessage(new HeliosT.Message(HeliosT.Command.FlushCache, objectId));
        }

        /// <summary>
        /// Puts a fresh number in the sixth integer slot and name and instance in the first two
        /// strings, then returns an Event wrapping the number. The event methods below follow the
        /// same pattern.
        /// </summary>
        public Event newEvent(string name, string instance)
        {
            int newEventReference = getUniqueValue();
            HeliosT.SendMessage(new HeliosT.Message(HeliosT.Command.NewEvent, objectId, 0, 0, 0, 0, newEventReference, name, instance));
            return new Event(newEventReference);
        }

        /// <summary>
        /// Sends only the command and this tracker's number; no handle is created.
        /// </summary>
        public void gameLaunch()
        {
            HeliosT.SendMessage(new HeliosT.Message(HeliosT.Command.GameLaunch, objectId));
        }
        public void gameClose()
        {
            HeliosT.SendMessage(new HeliosT.Message(HeliosT.Command.GameClose, objectId));
        }
        /// <summary>
        /// Each event method allocates its own number, so two calls with the same missionId still
        /// yield distinct Event handles.
        /// </summary>
        public Event missionStart(string missionId)
        {
            int newEventReference = getUniqueValue();
            HeliosT.SendMessage(new HeliosT.Message(HeliosT.Command.MissionStart, objectId, 0, 0, 0, 0, newEventReference, missionId));
            return new Event(newEventReference);
        }
        public Event missionEnd(string missionId)
        {
            int newEventReference = getUniqueValue();
            HeliosT.SendMessage(new HeliosT.Message(HeliosT.Command.MissionEnd, objectId, 0, 0, 0, 0, newEventReference, missionId));
            return new Event(newEventReference);
        }
        public Event ftueStep(string stepName)
        {
            int newEventReference = getUniqueValue();
            HeliosT.SendMessage(new HeliosT.Message(HeliosT.Command.FtueStep, objectId, 0, 0, 0, 0, newEventReference, stepName));
            return new Event(newEventReference);
        }
        /// <summary>
        /// A null tutorialName is sent as is; no default replaces it.
        /// </summary>
        public Event tutorialComplete(string tutorialName = null)
        {
            int newEventReference = getUniqueValue();
            HeliosT.SendMessage(new HeliosT.Message(HeliosT.Command.TutorialComplete, objectId, 0, 0, 0, 0, newEventReference, tutorialName));
            return new Event(newEventReference);
        }
        public Event collectEarnings(string gameTrigger)
        {
            int newEventReference = getUniqueValue();
            HeliosT.SendMessage(new HeliosT.Message(HeliosT.Command.CollectEarnings, objectId, 0, 0, 0, 0, newEventReference, gameTrigger));
            return new Event(newEventReference);
        }
        public Event purchase(string purchaseName)
        {
            int newEventReference = getUniqueValue();
            HeliosT.SendMessage(new HeliosT.Message(HeliosT.Command.Purchase, objectId, 0, 0, 0, 0, newEventReference, purchaseName));
            return new Event(newEventReference);
        }
        /// <summary>
        /// amount goes in the first numeric slot after four null string slots. The reward methods
        /// that take an int amount use the same layout.
        /// </summary>
        public Event purchaseIap(string sku, int amount)
        {
            int newEventReference = getUniqueValue();
            HeliosT.SendMessage(new HeliosT.Message(HeliosT.Command.PurchaseIap, objectId, 0, 0, 0, 0, newEventReference, sku, null, null, null, null, amount));
            return new Event(newEventReference);
        }
        public Event advertisementReward(string offerType, string adName)
        {
            int newEventReference = getUniqueValue();
            HeliosT.SendMessage(new HeliosT.Message(HeliosT.Command.AdvertisementReward, objectId, 0, 0, 0, 0, newEventReference, offerType, adName));
            return new Event(newEventReference);
        }
        public Event tapjoyReward(string offerType, int amount)
        {
            int newEventReference = getUniqueValue();
            HeliosT.SendMessage(new HeliosT.Message(HeliosT.Command.TapjoyReward, objectId, 0, 0, 0, 0, newEventReference, offerType, null, null, null, null, amount));
            return new Event(newEventReference);
        }
        public Event supersonicReward(string offerType, int amount)
        {
            int newEventReference = getUniqueValue();
            HeliosT.SendMessage(new HeliosT.Message(HeliosT.Command.SupersonicReward, objectId, 0, 0, 0, 0, newEventReference, offerType, null, null, null, null, amount));
            return new Event(newEventReference);
        }
        /// <summary>
        /// prevLevel defaults to -1 when omitted and is sent in the second numeric slot, after
        /// newLevel.
        /// </summary>
        public Event userLevelUp(int newLevel, int prevLevel=-1)
        {
            int newEventReference = getUniqueValue();
            HeliosT.SendMessage(new HeliosT.Message(HeliosT.Command.UserLevelup, objectId, 0, 0, 0, 0, newEventReference, null, null, null, null, null, newLevel, prevLevel));
            return new Event(newEventReference);
        }
        public Event campaignProgression(string campaignName, int newLevel)
        {
            int newEventReference = getUniqueValue();
            HeliosT.SendMessage(new HeliosT.Message(HeliosT.Command.CampaignProgression, objectId, 0, 0, 0, 0, newEventReference, campaignName, null, null, null, null, newLevel));
            return new Event(newEventReference);
        }
        public Event uiView(string viewName)
        {
            int newEventReference = getUniqueValue();
            HeliosT.SendMessage(new HeliosT.Message(HeliosT.Command.UiView, objectId, 0, 0, 0, 0, newEventReference, viewName));
            return new Event(newEventReference);
        }
        public Event uiClick(string viewName, string buttonName)
        {
            int newEventReference = getUniqueValue();
            HeliosT.SendMessage(new HeliosT.Message(HeliosT.Command.UiClick, objectId, 0, 0, 0, 0, newEventReference, viewName, buttonName));
            return new Event(newEventReference);
        }
        /// <summary>
        /// currentProgress, maxProgress and delta fill the first three numeric slots; delta
        /// defaults to 1.
        /// </summary>
        public Event progression(string progressionName, string targetName, int currentProgress, int maxProgress, int delta=1)
        {
            int newEventReference = getUniqueValue();
            HeliosT.SendMessage(new HeliosT.Message(HeliosT.Command.Progression, objectId, 0, 0, 0, 0, newEventReference, progressionName, targetName, null, null, null, currentProgress, maxProgress, delta));
            return new Event(newEventReference);
        }
    }

}
