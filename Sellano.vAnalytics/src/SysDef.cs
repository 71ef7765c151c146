/*
 * Maps short system type codes to display descriptions and back again. The static constructor
 * builds the reverse map from the forward map. UpdateWithCode merges codes into the forward map
 * and then rebuilds the reverse map, so both lookups stay in step after each update.
 * GetAllowSystemDescs asks ServiceWrapper for the system type codes and turns them into a sorted
 * list of descriptions. Null, empty or unknown input to either lookup returns an empty string,
 * never null.
 */
namespace Sellano.vAnalytics
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
    using System.Web;
    using NLog;

	using Sellano.vAnalytics.VAS;

	public class SysDef
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		public const string SystemTypeMcu = "MCU";
		public const string SystemTypeVcsControl = "VCS";
		public const string SystemTypeVcsExpressway = "VCSX";
		public const string SystemTypeTms = "TMS";
		public const string SystemTypeTmsProvisioning = "TPE";
		public const string SystemTypeIsdnGateway = "ISDN";
		public const string SystemTypeCtps = "CTPS";
		public const string SystemTypeCucm = "CUCM";
		public const string SystemTypeTcs = "TCS";
		public const string SystemTypePolycomDma = "DMA";
		public const string SystemTypePolycomRprm = "RPRM";
		public const string SystemTypeVidyo = "VIDYO";
		public const string SystemTypeLync = "LYNC";
        public const string SystemTypeSkypeForBusiness = "SKYPE";
		public const string SystemTypeAcano = "ACANO";
		public const string SystemTypePexip = "PEXIP";
		public const string SystemTypeWebex = "WEBEX";
		public const string SystemTypeCtpc = "CTPC";
		public const string SystemTypeVBrick = "VBRICK";
		public const string SystemTypeZoom = "ZOOM";
		public const string SystemTypeWire = "WIRE";
		public const string SystemTypeExchange = "EXCHG";
		public const string SystemTypeBlueJeans = "BJN";
		public const string SystemTypeCustom = "CUSTOM";
		public const string SystemTypeApps = "SELLANO";


        /// <summary>
        /// Keys are short type codes and values are display texts. CUSTOM and SELLANO have no
        /// entry, so TypeToDesc returns empty for them unless UpdateWithCode adds them.
        /// </summary>
        private static readonly Dictionary<string, string> TypeMap = new Dictionary<string, string>()
        {
            { SystemTypeMcu, "Cisco Multipoint Control Unit (MCU)" },
            { SystemTypeVcsControl, "Cisco VCS Control" },
            { SystemTypeVcsExpressway, "Cisco VCS Expressway" },
            { SystemTypeTms, "Cisco TelePresence Management System (TMS)" },
            { SystemTypeTmsProvisioning, "Cisco TMS Provisioning Extension" },
            { SystemTypeIsdnGateway, "Cisco ISDN Gateway" },
            { SystemTypeCtps, "Cisco TelePresence Server" }, 
            { SystemTypeCucm, "Cisco Unified Communication Manager (CUCM)" }, 
            { SystemTypeTcs, "Cisco Content Server" }, 
            { SystemTypePolycomDma, "Polycom DMA" }, 
            { SystemTypePolycomRprm, "Polycom RealPresence Resource Manager" }, 
            { SystemTypeVidyo, "Vidyo Router" }, 
            { SystemTypeLync, "Microsoft Lync" },
            { SystemTypeSkypeForBusiness, "Microsoft Skype For Business" },
            { SystemTypeAcano, "Acano Server" }, 
            { SystemTypePexip, "Pexip Server" }, 
            { SystemTypeWebex, "Cisco WebEx" }, 
            { SystemTypeCtpc, "Cisco TelePresence Conductor" }, 
            { SystemTypeVBrick, "VBrick Server" }, 
            { SystemTypeWire, "Sellano Wire Data" }, 
            { SystemTypeZoom, "Zoom" }, 
            { SystemTypeExchange, "Microsoft Exchange" },
			{ SystemTypeBlueJeans, "BlueJeans" }
			};

		/// <summary>
		/// Reverse of TypeMap, keyed by description. Only SyncDescMap writes to it, so it must be
		/// rebuilt whenever TypeMap changes. If two codes share a description, the code enumerated
		/// last wins.
		/// </summary>
		private static readonly Dictionary<string, string> DescMap;

		static SysDef()
		{
            DescMap = new Dictionary<string, string>();
			SyncDescMap();
		}

		private static void SyncDescMap()
		{
			// Clearing first drops descriptions that no longer appear in TypeMap, for example
			// after UpdateWithCode replaces the description of a code.
			DescMap.Clear();
			foreach(var kv in TypeMap) DescMap[kv.Value] = kv.Key;
		}


		public static void UpdateWithCode(Code[] codes)
		{
			foreach (Code c in codes)
			{
				// Adds new codes and overwrites the descriptions of existing ones. Codes are never
				// removed from the map.
				TypeMap[c.name] = c.description;
			}
			SyncDescMap();
		}

		public static List<string> GetAllowSystemDescs()
		{
			var codes = ServiceWrapper.Instance.GetSystemTypeCodes().ToList();
			var descs = new List<string>();
			foreach (var code in codes)
			{
				// Matches by substring, not by equality. A code named VCSX contains both VCS and
				// VCSX, so it adds both the Control and the Expressway descriptions. The same
				// description can therefore appear more than once in the result.
				var l = TypeMap.Keys.Where(k => code.name.Contains(k)).Select(k => TypeMap[k]).ToList();
				descs.AddRange(l);
			}
			descs.Sort();
			return descs;
		}

		public static string DescToType(string desc)
		{
			// Null or empty input returns an empty string, and so does a description with no
			// match, so callers cannot tell these cases apart.
			if (string.IsNullOrEmpty(desc)) return "";
			string v = null;
			if (DescMap.TryGetValue(desc, out v)) return v;
			return "";
		}

		public static string TypeToDesc(string type)
		{
			if (string.IsNullOrEmpty(type)) return "";
			string v = null;
			if (TypeMap.TryGetValue(type, out v)) return v;
			return "";
		}
		
		private static Func<string, string> ps;
	}
}
