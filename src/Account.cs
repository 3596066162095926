/*
 * A client-side KBEngine entity for the logged-in account. On init it announces login success
 * through the event system. On request it gathers device and app details into one JSON string and
 * sends them to its server-side counterpart.
 */
using KBEngine;
using UnityEngine;

public class Account : Entity
{
    public Account()
    {
    }

    public override void __init__()
    {
        // Listeners of onLoginSuccessfully get three items, in order: the app's entity_uuid, this
        // entity's id, and the entity itself.
        KBEngine.Event.fireOut("onLoginSuccessfully", new object[] { KBEngineApp.app.entity_uuid, this.id, this });
    }


    public override void onDestroy()
    {
        
    }

    public void LogDeviceInfo()
    {
        // The device details travel as a single JSON string argument to the base-side
        // logDeviceInfo method.
        baseCall("logDeviceInfo", new object[] { GetJsonStrOfDeviceInfo() });
    }

    private string GetJsonStrOfDeviceInfo()
    {
        DeviceInfo deviceInfo = new DeviceInfo();
        deviceInfo.DeviceID = SystemInfo.deviceUniqueIdentifier;
        deviceInfo.OS = SystemInfo.operatingSystem;
        deviceInfo.Model = SystemInfo.deviceModel;
        deviceInfo.DeviceName = SystemInfo.deviceName;
        deviceInfo.IDFA = string.Empty;
        deviceInfo.PackageName = Application.bundleIdentifier;
        deviceInfo.Language = I18NResource.GetLocalizePost();
        deviceInfo.Version = Cache.Instance.Version;
        // JsonUtility writes the public fields of the [Serializable] DeviceInfo, so Version goes
        // out as a number and every other field as a string.
        return JsonUtility.ToJson(deviceInfo);
    }

    [System.Serializable]
    private class DeviceInfo
    {
        public string OS;
        public string Model;
        public string DeviceID;
        public string IDFA;
        public string DeviceName;
        public string PackageName;
        public string Language;
        public int Version;
    }
}
