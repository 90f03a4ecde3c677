/*
 * Wraps the Android tracker library through direct JNI calls from Unity, holding a live Java
 * object in each wrapper rather than a reference number. _Helios creates or adopts the Java
 * tracker. Each tracking method calls the Java method of the same name and wraps any returned Java
 * object in an _Event or _User. Those handles forward their calls to the Java object they hold,
 * and chaining calls swap in whatever object Java returns. The regions marked for iOS only log and
 * return fixed values.
 */
using System;
using UnityEngine;
namespace _JalnoVo {
    /// <summary>
    /// Holds the Java event object and forwards every call to it; no event data is kept in C#.
    /// </summary>
    public class _Event {
        public _Event (AndroidJavaObject createdJavaEvent) {
            this.javaEvent = createdJavaEvent;
        }
        /// <summary>
        /// Each add call replaces this with the Java object that call returns, so later calls go to
        /// that object.
        /// </summary>
        private AndroidJavaObject javaEvent;
        public void record() {
            // Calls the Java record method on whatever object the last add call returned.
            javaEvent.Call("record");
        }

        #region iOS Dummy Code
        //Dummy code for iOS
        private int iIosEventIndex = -1;
        private static int Event_addParameterInt(int iEventIndex, string szName, int iValue) {Debug.Log("Interface not supported for Android.");return -1;}
        private static int Event_addParameterString(int iEventIndex, string szName, string szValue) {Debug.Log("Interface not supported for Android.");return -1;}
        private static int Event_addTransaction(int iEventIndex, string szType, string szName, int iDelta, int iBalance) {Debug.Log("Interface not supported for Android.");return -1;}
        private static int Event_addPurchase(int iEventIndex, string szBundle, double dRevenue, string szCurrency) {Debug.Log("Interface not supported for Android.");return -1;}
        private static void Event_record(int iEventIndex) {Debug.Log("Interface not supported for Android.");}
        public void setIosIndex(int iIndex) {Debug.Log("iOS Index not supported for Android.");}
        /// <summary>
        /// The iOS index accessors do not touch iIosEventIndex: the setter discards its argument
        /// and the getter returns -1.
        /// </summary>
        public int getIosIndex() {Debug.Log("iOS Index not supported for Android.");return -1;}
        #endregion iOS Dummy Code
        public _Event addParameter(string name, int value) {
            // Unity derives the Java method signature from the runtime argument types. An int here
            // and a string in the next overload therefore reach different Java addParameter
            // overloads.
            javaEvent = javaEvent.Call<AndroidJavaObject>("addParameter", new object[]{name, value});
            return this;
        }
        public _Event addParameter(string name, string value) {
            javaEvent = javaEvent.Call<AndroidJavaObject>("addParameter", new object[]{name, value});
            return this;
        }
        public _Event addTransaction(string type, string name, int delta, int balance) {
            javaEvent = javaEvent.Call<AndroidJavaObject>("addTransaction", new object[]{type, name, delta, balance});
            return this;
        }
        public _Event addPurchase(string bundle, double revenue, string currency) {
            // revenue is passed as a C# double, so the Java method is looked up with a double in
            // the second position.
            javaEvent = javaEvent.Call<AndroidJavaObject>("addPurchase", new object[]{bundle, revenue, currency});
            return this;
        }
        public _Event addScoreChange(int delta, int newBalance) {
            // delta and newBalance go as two ints; the two currency methods below have the same
            // shape.
            javaEvent = javaEvent.Call<AndroidJavaObject>("addScoreChange", new object[]{delta, newBalance});
            return this;
        }
        public _Event addPremiumCurrencyChange(int delta, int newBalance) {
            javaEvent = javaEvent.Call<AndroidJavaObject>("addPremiumCurrencyChange", new object[]{delta, newBalance});
            return this;
        }
        public _Event addRegularCurrencyChange(int delta, int newBalance) {
            javaEvent = javaEvent.Call<AndroidJavaObject>("addRegularCurrencyChange", new object[]{delta, newBalance});
            return this;
        }
    }
    /// <summary>
    /// Owns one Java tracker object. Of the tracking methods, only configureDevice checks it for
    /// null before calling.
    /// </summary>
    public class _Helios {
		private AndroidJavaObject javaHelios;
        /// <summary>
        /// Uses the caller's context as given; a null context is only logged and the Java object is
        /// still created with it.
        /// </summary>
        public _Helios(AndroidJavaObject context, string appId, string apiKey) {
            if (context==null) {
                Debug.Log("Context is null");
            }
            Debug.Log("THREAD inside create");
            javaHelios = new AndroidJavaObject("com.mirorex.libjalnovo.Helios", appId, apiKey, context);
            Debug.Log("THREAD completed create");
        }
        /// <summary>
        /// Adopts a Java tracker built elsewhere; no configuration call is made.
        /// </summary>
        public _Helios(AndroidJavaObject javaHelios) {
            this.javaHelios = javaHelios;
        }
        /// <summary>
        /// Looks up the application context through Unity's current activity and creates the Java
        /// tracker. It then passes a five-element int array to the tracker's configureObjects
        /// method; of the three constructors, only this one makes that call.
        /// </summary>
        public _Helios(string appId, string apiKey) {
            AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject context = activity.Call<AndroidJavaObject>("getApplicationContext");
            if (context==null) {
                Debug.Log("Context is null");
            }
            javaHelios = new AndroidJavaObject("com.mirorex.libjalnovo.Helios", appId, apiKey, context);
            int[] configValues = new int[]{1,-1,-1,-1,-1};
            javaHelios.Call("configureObjects", configValues);
        }

        /// <summary>
        /// Returns without calling Java when javaHelios is null. Arguments are otherwise forwarded
        /// as given, so null defaults reach Java unchanged.
        /// </summary>
        public void configureDevice(string deviceId=null, string deviceModel=null, string deviceVersion=null, string deviceVendorId=null, string deviceAdId=null, bool adTrackingEnabled=false) {
            //If helios was configured to call this way we have to watch out and avoid letting the Android object not be initialized.
            if (javaHelios==null) {
                return;
            }
            javaHelios.Call("configureDevice", deviceId, deviceModel, deviceVersion, deviceVendorId, deviceAdId, adTrackingEnabled);
        }
		
        /// <summary>
        /// The returned _User wraps the Java object from newUser; its later addId and record calls
        /// act on that object.
        /// </summary>
        public _User newUser(string userId) {
            return new _User(javaHelios.Call<AndroidJavaObject>("newUser", userId));
        }

        /// <summary>
        /// Asks Java for the current user on each call and wraps the result in a new _User, so two
        /// calls give two separate wrappers.
        /// </summary>
        public _User getCurrentUser() {
            return new _User(javaHelios.Call<AndroidJavaObject>("getCurrentUser"));
        }

        public void flushCache() {
            javaHelios.Call("flushCache");
        }

        /// <summary>
        /// Each event method wraps the Java event returned by the Java method of the same name; the
        /// tracker keeps no list of events.
        /// </summary>
        public _Event newEvent(string name, string instance) {
            return new _Event(javaHelios.Call<AndroidJavaObject>("newEvent",name, instance));
        }

        /// <summary>
        /// No value comes back, so launch and close produce no handle.
        /// </summary>
        public void gameLaunch() {
            javaHelios.Call("gameLaunch");
        }
        public void gameClose() {
            javaHelios.Call("gameClose");
        }
        public _Event missionStart(string missionId) {
            return new _Event(javaHelios.Call<AndroidJavaObject>("missionStart",missionId));
        }
        public _Event missionEnd(string missionId) {
            return new _Event(javaHelios.Call<AndroidJavaObject>("missionEnd",missionId));
        }
        public _Event ftueStep(string stepName) {
            return new _Event(javaHelios.Call<AndroidJavaObject>("ftueStep",stepName));
        }
        /// <summary>
        /// tutorialName defaults to null and is passed on unchanged.
        /// </summary>
        public _Event tutorialComplete(string tutorialName=null) {
            return new _Event(javaHelios.Call<AndroidJavaObject>("tutorialComplete",tutorialName));
        }
        public _Event collectEarnings(string gameTrigger) {
            return new _Event(javaHelios.Call<AndroidJavaObject>("collectEarnings",gameTrigger));
        }
        public _Event purchase(string purchaseName) {
            return new _Event(javaHelios.Call<AndroidJavaObject>("purchase",purchaseName));
        }
        public _Event purchaseIap(string sku, int amount) {
            // amount is sent as a Java int after the string sku. The two reward methods below that
            // take an amount use the same argument shape.
            return new _Event(javaHelios.Call<AndroidJavaObject>("purchaseIap",sku, amount));
        }
        public _Event advertisementReward(string offerType, string adName) {
            return new _Event(javaHelios.Call<AndroidJavaObject>("advertisementReward",offerType, adName));
        }
        public _Event tapjoyReward(string offerType, int amount) {
            return new _Event(javaHelios.Call<AndroidJavaObject>("tapjoyReward",offerType, amount));
        }
        public _Event supersonicReward(string offerType, int amount) {
            return new _Event(javaHelios.Call<AndroidJavaObject>("supersonicReward",offerType, amount));
        }
        /// <summary>
        /// prevLevel defaults to -1 and is always sent, so the Java method is called with two ints.
        /// </summary>
        public _Event userLevelUp(int newLevel, int prevLevel=-1) {
            return new _Event(javaHelios.Call<AndroidJavaObject>("userLevelUp",newLevel, prevLevel));
        }
        public _Event campaignProgression(string campaignName, int newLevel) {
            return new _Event(javaHelios.Call<AndroidJavaObject>("campaignProgression", campaignName, newLevel));
        }
        public _Event uiView(string viewName) {
            return new _Event(javaHelios.Call<AndroidJavaObject>("uiView",viewName));
        }
        public _Event uiClick(string viewName, string buttonName) {
            return new _Event(javaHelios.Call<AndroidJavaObject>("uiClick",viewName, buttonName));
        }
        /// <summary>
        /// delta defaults to 1; all five values are forwarded in the order given.
        /// </summary>
        public _Event progression(string progressionName, string targetName, int currentProgress, int maxProgress, int delta=1) {
            return new _Event(javaHelios.Call<AndroidJavaObject>("progression", progressionName, targetName, currentProgress, maxProgress, delta));
        }

        #region iOS Dummy Code
        //Dummy code for iOS
        private static int Helios_Constructor(string szAppId, string szApiKey) {Debug.Log("Interface not supported for Android.");return -1;}
        /// <summary>
        /// Every iOS stub in this region is private, and each one only logs and then returns -1 or
        /// nothing.
        /// </summary>
        private static int Helios_configureSystem(int[] aiParameters) {Debug.Log("Interface not supported for Android.");return -1;}
        private static int Helios_configureDevice(string szDeviceId, string szDeviceModel, string szDeviceVersion, string szDeviceVendorId, string szDeviceAdId, bool bAdTrackingEnabled) {Debug.Log("Interface not supported for Android.");return -1;}
        private static int Helios_newUser(string szUserId) {Debug.Log("Interface not supported for Android.");return -1;}
        private static void Helios_flushCache() {Debug.Log("Interface not supported for Android.");}
        private static int Helios_newEvent(string szName, string szInstance) {Debug.Log("Interface not supported for Android.");return -1;}
        private static void Helios_gameLaunch() {Debug.Log("Interface not supported for Android.");}
        private static void Helios_gameClose() {Debug.Log("Interface not supported for Android.");}
        private static int Helios_missionStart(string szMissionId) {Debug.Log("Interface not supported for Android.");return -1;}
        private static int Helios_missionEnd(string szMissionId) {Debug.Log("Interface not supported for Android.");return -1;}
        private static int Helios_ftueStep(string szStepName) {Debug.Log("Interface not supported for Android.");return -1;}
        private static int Helios_tutorialComplete(string szTutorialName) {Debug.Log("Interface not supported for Android.");return -1;}
        private static int Helios_purchaseIap(string szSku, int iAmount) {Debug.Log("Interface not supported for Android.");return -1;}
        private static int Helios_tapjoyReward(string szOfferType, int iAmount) {Debug.Log("Interface not supported for Android.");return -1;}
        private static int Helios_supersonicReward(string szOfferType, int iAmount) {Debug.Log("Interface not supported for Android.");return -1;}
        private static int Helios_userLevelUp(int iNewLevel, int iPrevLevel) {Debug.Log("Interface not supported for Android.");return -1;}
        private static int Helios_campaignProgression(string szCampaignName, int iNewLevel) {Debug.Log("Interface not supported for Android.");return -1;}
        private static int Helios_uiView(string szViewName) {Debug.Log("Interface not supported for Android.");return -1;}
        private static int Helios_uiClick(string szViewName, string szButtonName) {Debug.Log("Interface not supported for Android.");return -1;}
        private static int Helios_advertisementReward(string szOfferType, string szAdName) {Debug.Log("Interface not supported for Android.");return -1;}
        private static int Helios_purchase(string szPurchaseName) {Debug.Log("Interface not supported for Android.");return -1;}
        private static int Helios_progression(string szProgressionName, string szTargetName, int iCurrentProgress, int iMaxProgress, int iDelta) {Debug.Log("Interface not supported for Android.");return -1;}
        private static int Helios_collectEarnings(string szGameTrigger) {Debug.Log("Interface not supported for Android.");return -1;}
        #endregion iOS Dummy Code

    }
	
    /// <summary>
    /// Holds the Java user object. As in _Event, addId replaces it with the object the call
    /// returns.
    /// </summary>
    public class _User {
        private AndroidJavaObject javaUser;
        public _User(AndroidJavaObject javaUser) {
            this.javaUser = javaUser;
        }

        public string getUserId() {
            // Reads the id from the Java object on each call rather than caching it.
            return javaUser.Call<string>("getUserId");
        }

        public _User addId(string idSystem, string userIdInformation) {
            // Both strings are passed in order, and the returned Java object becomes the one later
            // calls, including record, use.
            javaUser = javaUser.Call<AndroidJavaObject>("addId", idSystem, userIdInformation);
            return this;
        }
        public void record() {
            javaUser.Call("record");
        }
        #region iOS Dummy Code
        //Dummy code for iOS
        private int iIosUserIndex = -1;
        private static int User_addId(int iUserIndex, string szIdSystem, string szUserIdInformation) {Debug.Log("Interface not supported for Android.");return -1;}
        private static void User_record(int iUserIndex) {Debug.Log("Interface not supported for Android.");}
        /// <summary>
        /// The iOS index accessors leave iIosUserIndex untouched; the getter returns -1.
        /// </summary>
        public void setIosIndex(int iIndex) {Debug.Log("iOS Index not supported for Android.");}
        public int getIosIndex() {Debug.Log("iOS Index not supported for Android.");return -1;}
        #endregion iOS Dummy Code

    }
}
