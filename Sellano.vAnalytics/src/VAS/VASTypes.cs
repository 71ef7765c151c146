using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Sellano.vAnalytics.VAS {
	[Serializable()]
	[XmlType(Namespace = "http://van.webservice.sellano.com/")]
	[DesignerCategory("code")]
	[GeneratedCode("System.Xml", "4.0.30319.34234")]
	[DebuggerStepThrough()]
	public class ViSystem {
		private ConfigValue[] configValuesField;
		private string connInfoField;
		private string descriptionField;
		private string extraInfoField;
		private string hostField;
		private long idField;
		private string macAddressField;
		private string nameField;
		private string passwordField;
		private bool pollEnabledField;
		private string serialField;
		private string statusField;
		private string typeField;
		private string usernameField;

		[XmlElement("configValues", Form=XmlSchemaForm.Unqualified, IsNullable=true)]
		public ConfigValue[] configValues {
			get {
				return this.configValuesField;
			}
			set {
				this.configValuesField = value;
			}
		}
		
		[XmlElement(Form=XmlSchemaForm.Unqualified)]
		public string connInfo {
			get {
				return this.connInfoField;
			}
			set {
				this.connInfoField = value;
			}
		}
		
		[XmlElement(Form=XmlSchemaForm.Unqualified)]
		public string description {
			get {
				return this.descriptionField;
			}
			set {
				this.descriptionField = value;
			}
		}
		
		[XmlElement(Form=XmlSchemaForm.Unqualified)]
		public string extraInfo {
			get {
				return this.extraInfoField;
			}
			set {
				this.extraInfoField = value;
			}
		}
		
		[XmlElement(Form=XmlSchemaForm.Unqualified)]
		public string host {
			get {
				return this.hostField;
			}
			set {
				this.hostField = value;
			}
		}
		
		[XmlElement(Form=XmlSchemaForm.Unqualified)]
		public long id {
			get {
				return this.idField;
			}
			set {
				this.idField = value;
			}
		}
		
		[XmlElement(Form=XmlSchemaForm.Unqualified)]
		public string macAddress {
			get {
				return this.macAddressField;
			}
			set {
				this.macAddressField = value;
			}
		}
		
		[XmlElement(Form=XmlSchemaForm.Unqualified)]
		public string name {
			get {
				return this.nameField;
			}
			set {
				this.nameField = value;
			}
		}
		
		[XmlElement(Form=XmlSchemaForm.Unqualified)]
		public string password {
			get {
				return this.passwordField;
			}
			set {
				this.passwordField = value;
			}
		}
		
		[XmlElement(Form=XmlSchemaForm.Unqualified)]
		public bool pollEnabled {
			get {
				return this.pollEnabledField;
			}
			set {
				this.pollEnabledField = value;
			}
		}
		
		[XmlElement(Form=XmlSchemaForm.Unqualified)]
		public string serial {
			get {
				return this.serialField;
			}
			set {
				this.serialField = value;
			}
		}
		
		[XmlElement(Form=XmlSchemaForm.Unqualified)]
		public string status {
			get {
				return this.statusField;
			}
			set {
				this.statusField = value;
			}
		}
		
		[XmlElement(Form=XmlSchemaForm.Unqualified)]
		public string type {
			get {
				return this.typeField;
			}
			set {
				this.typeField = value;
			}
		}
		
		[XmlElement(Form=XmlSchemaForm.Unqualified)]
		public string username {
			get {
				return this.usernameField;
			}
			set {
				this.usernameField = value;
			}
		}

		public ViSystem() {
		}

		public ViSystem(ViSystem copy) {
			this.configValuesField = copy.configValuesField;
			this.connInfoField = copy.connInfoField;
			this.descriptionField = copy.descriptionField;
			this.extraInfoField = copy.extraInfoField;
			this.hostField = copy.hostField;
			this.idField = copy.idField;
			this.macAddressField = copy.macAddressField;
			this.nameField = copy.nameField;
			this.passwordField = copy.passwordField;
			this.pollEnabledField = copy.pollEnabledField;
			this.serialField = copy.serialField;
			this.statusField = copy.statusField;
			this.typeField = copy.typeField;
			this.usernameField = copy.usernameField;
		}

		public bool IsPresenceServer() {
			return extraInfo != null && extraInfo.Contains("presence");
		}

		/// <summary>
		/// Retrieves a configuration value passed in the system's connection info
		/// </summary>
		public string GetConfig(string key, string defaultValue) {
			var value = GetConfigValue(key);
			if (!string.IsNullOrEmpty(value))
				return value;
			return defaultValue;
		}
		/// <summary>
		/// Retrieves a configuration value passed in the system's connection info
		/// </summary>
		public int GetConfig(string key, int defaultValue) {
			var value = GetConfigValue(key);
			try {
				return Int32.Parse(value);
			} catch { /* ignore */ }
			return defaultValue;
		}

		/// <summary>
		/// Retrieves a configuration value passed in the system's connection info
		/// </summary>
		public double GetConfig(string key, double defaultValue) {
			var value = GetConfigValue(key);
			try {
				return Double.Parse(value);
			} catch { /* ignore */ }
			return defaultValue;
		}

		/// <summary>
		/// Retrieves a configuration value passed in the system's connection info
		/// </summary>
		public bool GetConfig(string key, bool defaultValue) {
			var value = GetConfigValue(key);
			try {
				return Boolean.Parse(value);
			} catch { /* ignore */ }
			return defaultValue;
		}

		IDictionary<string, string> _configMap;
		public string GetConfigValue(string key) {
			if (_configMap == null) {
				_configMap = Common.StringDataUtil.DecomposeData(connInfo);
			}
			string value;
			if (_configMap.TryGetValue(key, out value)) {
				return value;
			}
			return null;
		}

	}


	[Serializable()]
	[XmlType(Namespace = "http://van.webservice.sellano.com/")]
	[DesignerCategory("code")]
	[GeneratedCode("System.Xml", "4.0.30319.34234")]
	[DebuggerStepThrough()]
	public class Endpoint {
		private string aliasesField;
		private string descriptionField;
		private string externalIdField;
		private string firmwareField;
		private string hardwareInfoField;
		private string hostAddressField;
		private long idField;
		private string loginField;
		private string miscDataField;
		private string nameField;
		private string passwordField;
		private Protocol protocolField;
		private bool protocolFieldSpecified;
		private string sourceLabelField;
		private string statusField;
		private string typeField;

		[XmlElement(Form=XmlSchemaForm.Unqualified)]
		public string aliases {
			get {
				return this.aliasesField;
			}
			set {
				this.aliasesField = value;
			}
		}
		
		[XmlElement(Form=XmlSchemaForm.Unqualified)]
		public string description {
			get {
				return this.descriptionField;
			}
			set {
				this.descriptionField = value;
			}
		}
		
		[XmlElement(Form=XmlSchemaForm.Unqualified)]
		public string externalId {
			get {
				return this.externalIdField;
			}
			set {
				this.externalIdField = value;
			}
		}
		
		[XmlElement(Form=XmlSchemaForm.Unqualified)]
		public string firmware {
			get {
				return this.firmwareField;
			}
			set {
				this.firmwareField = value;
			}
		}
		
		[XmlElement(Form = XmlSchemaForm.Unqualified)]
		public string hardwareInfo {
			get {
				return this.hardwareInfoField;
			}
			set {
				this.hardwareInfoField = value;
			}
		}

		/// <summary>
		/// ip address of the endpoint, if known.
		/// </summary>
		[XmlElement(Form = XmlSchemaForm.Unqualified)]
		public string hostAddress {
			get {
				return this.hostAddressField;
			}
			set {
				this.hostAddressField = value;
			}
		}
		
		[XmlElement(Form=XmlSchemaForm.Unqualified)]
		public long id {
			get {
				return this.idField;
			}
			set {
				this.idField = value;
			}
		}
		
		[XmlElement(Form=XmlSchemaForm.Unqualified)]
		public string login {
			get {
				return this.loginField;
			}
			set {
				this.loginField = value;
			}
		}
		
		[XmlElement(Form = XmlSchemaForm.Unqualified)]
		public string miscData {
			get {
				return this.miscDataField;
			}
			set {
				this.miscDataField = value;
			}
		}
		
		[XmlElement(Form=XmlSchemaForm.Unqualified)]
		public string name {
			get {
				return this.nameField;
			}
			set {
				this.nameField = value;
			}
		}
		
		[XmlElement(Form=XmlSchemaForm.Unqualified)]
		public string password {
			get {
				return this.passwordField;
			}
			set {
				this.passwordField = value;
			}
		}
		
		[XmlElement(Form=XmlSchemaForm.Unqualified)]
		public Protocol protocol {
			get {
				return this.protocolField;
			}
			set {
				this.protocolField = value;
			}
		}
		
		[XmlIgnore()]
		public bool protocolSpecified {
			get {
				return this.protocolFieldSpecified;
			}
			set {
				this.protocolFieldSpecified = value;
			}
		}
		
		[XmlElement(Form=XmlSchemaForm.Unqualified)]
		public string sourceLabel {
			get {
				return this.sourceLabelField;
			}
			set {
				this.sourceLabelField = value;
			}
		}
		
		[XmlElement(Form=XmlSchemaForm.Unqualified)]
		public string status {
			get {
				return this.statusField;
			}
			set {
				this.statusField = value;
			}
		}
		
		[XmlElement(Form=XmlSchemaForm.Unqualified)]
		public string type {
			get {
				return this.typeField;
			}
			set {
				this.typeField = value;
			}
		}

		public IEnumerable<string> Aliases {
			get {
				if (aliases != null)
					return aliases.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
				return new String[0];
			}
		}

		public string CucmDeviceName {
			get {
				if (string.IsNullOrWhiteSpace(miscData)) return null;
				var dataMap = Common.StringDataUtil.DecomposeData(miscData);
				string value;
				if (dataMap.TryGetValue("cucmDeviceName", out value))
					return value;
				return null;
			}
		}

		public Endpoint() {
		}
	}
}
