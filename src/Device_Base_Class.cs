namespace TorteDex
{
    /// <summary>
    /// A device that answered the search broadcast, and whether it has answered over TCP since.
    /// </summary>
    public class Device_Base_Class
    {
        public string IP;
        public string LAN_MAC;
        public int Appid;
        public bool IS_Get_Name;
    }
}
