using System;
using System.Runtime.InteropServices;

namespace Gartelix.Dashboard.Remote.Domain_Model
{
    #region ArrayConstants
    /// <summary>
    /// Storage constants
    /// </summary>
    public struct ArrayConstants
    {
        //Used in structures to determine array size for product
        public const int MAX_PRODUCT_CHAR = 16;
        
        //Used in structures to determine array size for serial
        public const int MAX_SERIAL_CHAR = 20;

        //Used in structures to determine array size for revision
        public const int MAX_REVISION_CHAR = 6;
        
        //Maximum drive letter
        public const int MAX_DRIVE_LETTER = 100;
    }
    #endregion

    #region AllPID
    /// <summary>
    /// All device PIDs within one type
    /// </summary>
    public enum AllPID : int
    {
        // OT4COMBO
        PID_OT4COMBO   = 0x7300,

        // OT4Lite
		PID_OT4LITE    = 0x7310,         

        // OT4Diablo
		PID_OT4DIABLO  = 0x7328,

        // OT4Mini
		PID_OT4MINI    = 0x7350,

        // FDEOT4
        PID_FDE = 0x7550,

        // Jade35
		PID_JADE35    = 0x7410,

        // Jade25
		PID_JADE25    = 0x7450,

        // FAGO
        PID_FAGO = 0x2000,
        /// <summary>
        /// Values are not unique in this enum: REPLICA_B equals REBIT25, and ROCKITFW_B equals
        /// ROCKIT_B. Enum.ToString on a shared value can return either name.
        /// </summary>
        PID_CEDAR_FDE = 0x2012,
		
		// Cedar25
		PID_CEDAR25  = 0x2100,
		PID_CEDAR25C1 = 0x2101,
		PID_CEDAR25C2 = 0x2102,
		PID_CEDAR25C3 = 0x2103,
        PID_CEDAR25C4 = 0x2110,

		// FAGO SMALL
		PID_FAGOSMALL = 0x2120,

        // FADESK or Cedar35 Desktop
        PID_FA35DESK = 0x3000,
		PID_CEDAR35  = 0x3001,
		PID_CEDAR35C1 = 0x3002,
		PID_CEDAR35C2 = 0x3003,
		PID_CEDAR35C3 = 0x3004,
        PID_CEDAR35C4 = 0x3008,

		// FAPRO
		PID_FA35PROFW4 = 0x3100,
		PID_CEDAR35PRO  = 0x3101,
		PID_CEDAR35PROC1 = 0x3102,
		PID_CEDAR35PROC2 = 0x3103,
		PID_CEDAR35PROC3 = 0x3104,
		PID_FA35PRO  = 0x3110,
		
		// Badaglia25
		PID_BADAS25  = 0x2500,
		PID_BADAS25C1 = 0x2501,
		PID_BADAS25C2 = 0x2502,
		PID_BADAS35  = 0x3401,
		PID_BADAS35C1 = 0x3402,
		PID_BADAS35C2 = 0x3403,
		PID_BADAS35C3 = 0x3411,
		
		// Rebit25, Rebit35
		PID_REBIT25   = 0x2400,
		PID_REBIT25C1 = 0x2401,
		PID_REBIT25C2 = 0x2402,
		PID_REBIT25C3 = 0x2403,
        
        // Rebit25 Replica
        PID_REPLICA_B = 0x2400,
        /// <summary>
        /// The _B and _T pairs appear to mark the lowest and highest PID of a family range, for
        /// example 0x2400 to 0x24FF.
        /// </summary>
        PID_REPLICA_T = 0x24FF,

		// Raptor25
		PID_RAPTOR25  = 0x2300,
		PID_RAPTOR25C1 = 0x2301,
		PID_RAPTOR25C2 = 0x2302,
		PID_RAPTOR25C3 = 0x2303,
		PID_RAPTOR35  = 0x3300,
		PID_RAPTOR35C1 = 0x3301,
		PID_RAPTOR35C2 = 0x3302,
		PID_RAPTOR35C3 = 0x3303,

		// SBAFDE25
        PID_SBAFDE25 = 0x2503,
		PID_SBAFDE25C1 = 0x2504,
		PID_SBAFDE25C2 = 0x2505,

		// SANSDISK 35mm
		PID_ROCKIT35   = 0x5081,   
		
		// ROCKITPLUS
		PID_ROCKITPLUS  = 0x5111,

		// ROCKIT USB 2.0
		PID_ROCKIT      = 0x5011,   
		PID_ROCKIT_B    = 0x5000,   
		PID_ROCKIT_T    = 0x50FF, 

		// ROCKITPLUS USB 2.0
		PID_ROCKITPLUS_B   = 0x5100, 	
		PID_ROCKITPLUS_T   = 0x51FF,   

		// ROCKITFW USB 2.0
		PID_ROCKITFW_B   = 0x5000,   	
		PID_ROCKITFW_T   = 0x500F, 

		// ROCKITPLUSFW USB 2.0
		PID_ROCKITPLUSFW_B  = 0x5100,  
		PID_ROCKITPLUSFW_T  = 0x510F,  

		// ROCKITESATA USB 2.0
		PID_ROCKITESATA_B  = 0x5010,  	
		PID_ROCKITESATA_T  = 0x501F, 

		// ROCKITPLUSESATA USB 2.0
		PID_ROCKITPLUSESATA_B = 0x5110,	
		PID_ROCKITPLUSESATA_T = 0x511F,
		
		// SANSDISK 3.5mm
		PID_ROCKIT35_B  = 0x5071,   	
		/// <summary>
		/// ROCKIT35 at 0x5081 falls inside 0x5071 to 0x50F2, and ROCKITESATA's range 0x5010 to
		/// 0x501F lies inside ROCKIT's 0x5000 to 0x50FF, so the narrower ranges should be checked
		/// before the wider ones.
		/// </summary>
		PID_ROCKIT35_T  = 0x50F2
    }
    #endregion

    #region DEVICE_INTO
    /// <summary>
    /// Device structure that is used by the driver to retrieve the extended drive information
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct DEVICE_INFO
    { 
        /// <summary>
        /// ByValTStr fixes each string at its SizeConst in characters. With CharSet.Auto, the byte
        /// size of those characters depends on the platform, which changes the structure layout.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ArrayConstants.MAX_DRIVE_LETTER + 1)]  //101
        public string cDriveLetter;					//Drive letter

        /// <summary>
        /// Each size is one more than its ArrayConstants limit to leave room for the terminating
        /// null, giving 17, 21 and 7.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ArrayConstants.MAX_PRODUCT_CHAR + 1)]  //17
        public string cProductID;		  	    		//Product name

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ArrayConstants.MAX_SERIAL_CHAR + 1)]  //21
        public string cSerialNo;			   		   //Serial No
          
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ArrayConstants.MAX_REVISION_CHAR + 1)]  //7
        public string cRevision;  			    		//Firmware revison

        /// <summary>
        /// Field order and types must match the native structure exactly, since
        /// LayoutKind.Sequential maps them by position.
        /// </summary>
        public byte bPowerSupported;   		    		//Power option supported (0 = Not Supported, 1 = Supported)
        
        public byte bLedSupported;   		      		//Led option supported (0 = Not Supported, 1 = Supported)
        
        public byte bCapacityLedSupported;   		 	//Capacity Led option supported (0 = Not Supported, 1 = Supported)
        
        public byte bSMARTSupported;    			    //SMART option supported (0 = Not Supported, 1 = Supported)
        
        public byte bSAT;   			     			  //Preferred Access Type
        
        public byte bMini;   						        //is it a Mini device?
        
        public byte bRaid0Supported;   				    //Raid 0 option supported (0 = Not Supported, 1 = Supported)
        
        public byte bRaid01Supported;					    //Raid 01 option supported
        
        /// <summary>
        /// PID and VID are signed 16-bit, so IDs of 0x8000 or more come out negative.
        /// </summary>
        public Int16 PID;								          //Product ID from device
        
        public Int16 VID;								          //Vendor ID from device
        
        public byte bVSPID;								        //Virtual Storage PID
    };
    #endregion

    public delegate void DriveTestProgresEventHandler(int percent, int status);

    public static class ProductIDNames
    {

        public const string FREE_AGENT_GO_SMALL = "FreeAgentGoSmall";
        public const string FREE_AGENT_GO = "FreeAgent Go";
        public const string FREE_AGENT_DESKTOP = "FreeAgentDesktop";
        public const string FREE_AGENT_PRO = "FreeAgent Pro";
        public const string FREE_AGENT_PRO_FW4 = "FreeAgentPro FW4";
        public const string FREE_AGENT_XT = "FreeAgent XT";
        public const string DESKTOP = "Desktop";
        public const string FREE_AGENT_GO_FLEX = "FreeAgent GoFlex";
        public const string FA_GO_FLEX_DESK = "FA GoFlex Desk";
        public const string FA_GO_FLEX_PRO = "FA GoFlex Pro";
    }
}
