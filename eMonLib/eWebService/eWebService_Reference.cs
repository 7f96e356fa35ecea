namespace eMonLib.eWebService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3074")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://monitorservice.example/")]
    public class DrivePacket {
        
        private string accountIdField;
        
        private string customerIdField;
        
        private string locationIdField;
        
        private string machineNameField;
        
        private short pollField;
        
        private short changePollField;
        
        private short changePercentField;
        
        private bool bNewValuesField;
        
        private ushort availabilityField;
        
        private uint configManagerErrorCodeField;
        
        private bool errorClearedField;
        
        private string driveIdField;
        
        private string errorDescriptionField;
        
        private string fileSystemField;
        
        private ulong freeField;
        
        private uint lastErrorCodeField;
        
        private int percentFullField;
        
        private ulong sizeField;
        
        private string statusField;
        
        private bool volumeDirtyField;
        
        public string accountId {
            get {
                return this.accountIdField;
            }
            set {
                this.accountIdField = value;
            }
        }
        
        public string customerId {
            get {
                return this.customerIdField;
            }
            set {
                this.customerIdField = value;
            }
        }
        
        public string locationId {
            get {
                return this.locationIdField;
            }
            set {
                this.locationIdField = value;
            }
        }
        
        public string machineName {
            get {
                return this.machineNameField;
            }
            set {
                this.machineNameField = value;
            }
        }
        
        public short poll {
            get {
                return this.pollField;
            }
            set {
                this.pollField = value;
            }
        }
        
        public short changePoll {
            get {
                return this.changePollField;
            }
            set {
                this.changePollField = value;
            }
        }
        
        public short changePercent {
            get {
                return this.changePercentField;
            }
            set {
                this.changePercentField = value;
            }
        }
        
        public bool bNewValues {
            get {
                return this.bNewValuesField;
            }
            set {
                this.bNewValuesField = value;
            }
        }
        
        public ushort availability {
            get {
                return this.availabilityField;
            }
            set {
                this.availabilityField = value;
            }
        }
        
        public uint ConfigManagerErrorCode {
            get {
                return this.configManagerErrorCodeField;
            }
            set {
                this.configManagerErrorCodeField = value;
            }
        }
        
        public bool ErrorCleared {
            get {
                return this.errorClearedField;
            }
            set {
                this.errorClearedField = value;
            }
        }
        
        public string driveId {
            get {
                return this.driveIdField;
            }
            set {
                this.driveIdField = value;
            }
        }
        
        public string errorDescription {
            get {
                return this.errorDescriptionField;
            }
            set {
                this.errorDescriptionField = value;
            }
        }
        
        public string fileSystem {
            get {
                return this.fileSystemField;
            }
            set {
                this.fileSystemField = value;
            }
        }
        
        public ulong free {
            get {
                return this.freeField;
            }
            set {
                this.freeField = value;
            }
        }
        
        public uint lastErrorCode {
            get {
                return this.lastErrorCodeField;
            }
            set {
                this.lastErrorCodeField = value;
            }
        }
        
        public int percentFull {
            get {
                return this.percentFullField;
            }
            set {
                this.percentFullField = value;
            }
        }
        
        public ulong size {
            get {
                return this.sizeField;
            }
            set {
                this.sizeField = value;
            }
        }
        
        public string status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        public bool volumeDirty {
            get {
                return this.volumeDirtyField;
            }
            set {
                this.volumeDirtyField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3074")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://monitorservice.example/")]
    public class SystemPacketRtn {
        
        private string statusField;
        
        private short pollField;
        
        private short changePollField;
        
        private string newUrlField;
        
        private bool bCheckUpdatesField;
        
        private bool bForceUpdatesField;
        
        public string status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        public short poll {
            get {
                return this.pollField;
            }
            set {
                this.pollField = value;
            }
        }
        
        public short changePoll {
            get {
                return this.changePollField;
            }
            set {
                this.changePollField = value;
            }
        }
        
        public string newUrl {
            get {
                return this.newUrlField;
            }
            set {
                this.newUrlField = value;
            }
        }
        
        public bool bCheckUpdates {
            get {
                return this.bCheckUpdatesField;
            }
            set {
                this.bCheckUpdatesField = value;
            }
        }
        
        public bool bForceUpdates {
            get {
                return this.bForceUpdatesField;
            }
            set {
                this.bForceUpdatesField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3074")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://monitorservice.example/")]
    public class SystemPacket {
        
        private string accountIdField;
        
        private string customerIdField;
        
        private string locationIdField;
        
        private string machineNameField;
        
        private short pollField;
        
        private short changePollField;
        
        private bool bNewValuesField;
        
        private string eMonVersionField;
        
        private string osVersionField;
        
        private string osBuildNumberField;
        
        private string osVersionNumberField;
        
        private string osBuildTypeField;
        
        private string csdVersionField;
        
        private System.DateTime osInstallDateField;
        
        private System.DateTime lastBootTimeField;
        
        private string osSerialNumberField;
        
        private string osStatusField;
        
        private string osCaptionField;
        
        private string systemTypeField;
        
        private int processorCountField;
        
        private int totalPhysicalMemoryField;
        
        private string domainNameField;
        
        private int domainRoleField;
        
        private bool partOfDomainField;
        
        private string manufactureField;
        
        private string modelField;
        
        public string accountId {
            get {
                return this.accountIdField;
            }
            set {
                this.accountIdField = value;
            }
        }
        
        public string customerId {
            get {
                return this.customerIdField;
            }
            set {
                this.customerIdField = value;
            }
        }
        
        public string locationId {
            get {
                return this.locationIdField;
            }
            set {
                this.locationIdField = value;
            }
        }
        
        public string machineName {
            get {
                return this.machineNameField;
            }
            set {
                this.machineNameField = value;
            }
        }
        
        public short poll {
            get {
                return this.pollField;
            }
            set {
                this.pollField = value;
            }
        }
        
        public short changePoll {
            get {
                return this.changePollField;
            }
            set {
                this.changePollField = value;
            }
        }
        
        public bool bNewValues {
            get {
                return this.bNewValuesField;
            }
            set {
                this.bNewValuesField = value;
            }
        }
        
        public string eMonVersion {
            get {
                return this.eMonVersionField;
            }
            set {
                this.eMonVersionField = value;
            }
        }
        
        public string osVersion {
            get {
                return this.osVersionField;
            }
            set {
                this.osVersionField = value;
            }
        }
        
        public string osBuildNumber {
            get {
                return this.osBuildNumberField;
            }
            set {
                this.osBuildNumberField = value;
            }
        }
        
        public string osVersionNumber {
            get {
                return this.osVersionNumberField;
            }
            set {
                this.osVersionNumberField = value;
            }
        }
        
        public string osBuildType {
            get {
                return this.osBuildTypeField;
            }
            set {
                this.osBuildTypeField = value;
            }
        }
        
        public string csdVersion {
            get {
                return this.csdVersionField;
            }
            set {
                this.csdVersionField = value;
            }
        }
        
        public System.DateTime osInstallDate {
            get {
                return this.osInstallDateField;
            }
            set {
                this.osInstallDateField = value;
            }
        }
        
        public System.DateTime lastBootTime {
            get {
                return this.lastBootTimeField;
            }
            set {
                this.lastBootTimeField = value;
            }
        }
        
        public string osSerialNumber {
            get {
                return this.osSerialNumberField;
            }
            set {
                this.osSerialNumberField = value;
            }
        }
        
        public string osStatus {
            get {
                return this.osStatusField;
            }
            set {
                this.osStatusField = value;
            }
        }
        
        public string osCaption {
            get {
                return this.osCaptionField;
            }
            set {
                this.osCaptionField = value;
            }
        }
        
        public string systemType {
            get {
                return this.systemTypeField;
            }
            set {
                this.systemTypeField = value;
            }
        }
        
        public int processorCount {
            get {
                return this.processorCountField;
            }
            set {
                this.processorCountField = value;
            }
        }
        
        public int totalPhysicalMemory {
            get {
                return this.totalPhysicalMemoryField;
            }
            set {
                this.totalPhysicalMemoryField = value;
            }
        }
        
        public string domainName {
            get {
                return this.domainNameField;
            }
            set {
                this.domainNameField = value;
            }
        }
        
        public int domainRole {
            get {
                return this.domainRoleField;
            }
            set {
                this.domainRoleField = value;
            }
        }
        
        public bool partOfDomain {
            get {
                return this.partOfDomainField;
            }
            set {
                this.partOfDomainField = value;
            }
        }
        
        public string manufacture {
            get {
                return this.manufactureField;
            }
            set {
                this.manufactureField = value;
            }
        }
        
        public string model {
            get {
                return this.modelField;
            }
            set {
                this.modelField = value;
            }
        }
    }


    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3074")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://monitorservice.example/")]
    public class EventLogsToMonitor {
        
        private string sEventLogField;
        
        private int iEventIdField;
        
        private string sEventSourceField;
        
        private bool bEventInfoField;
        
        private bool bEventWarningField;
        
        private bool bEventErrorField;
        
        public string sEventLog {
            get {
                return this.sEventLogField;
            }
            set {
                this.sEventLogField = value;
            }
        }
        
        public int iEventId {
            get {
                return this.iEventIdField;
            }
            set {
                this.iEventIdField = value;
            }
        }
        
        public string sEventSource {
            get {
                return this.sEventSourceField;
            }
            set {
                this.sEventSourceField = value;
            }
        }
        
        public bool bEventInfo {
            get {
                return this.bEventInfoField;
            }
            set {
                this.bEventInfoField = value;
            }
        }
        
        public bool bEventWarning {
            get {
                return this.bEventWarningField;
            }
            set {
                this.bEventWarningField = value;
            }
        }
        
        public bool bEventError {
            get {
                return this.bEventErrorField;
            }
            set {
                this.bEventErrorField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3074")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://monitorservice.example/")]
    public class EventLogsToPollPacketRtn {
        
        private string statusField;

        private string checksumField;
        
        private EventLogsToMonitor[] myListField;
        
        public string status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }

        public string checksum {
            get {
                return this.checksumField;
            }
            set {
                this.checksumField = value;
            }
        }
        
        public EventLogsToMonitor[] myList {
            get {
                return this.myListField;
            }
            set {
                this.myListField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3074")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://monitorservice.example/")]
    public class EventLogsToPollPacket {
        
        private string accountIdField;
        
        private string customerIdField;
        
        private string locationIdField;
        
        private string machineNameField;

        public string accountId {
            get {
                return this.accountIdField;
            }
            set {
                this.accountIdField = value;
            }
        }
        
        public string customerId {
            get {
                return this.customerIdField;
            }
            set {
                this.customerIdField = value;
            }
        }
        
        public string locationId {
            get {
                return this.locationIdField;
            }
            set {
                this.locationIdField = value;
            }
        }
        
        public string machineName {
            get {
                return this.machineNameField;
            }
            set {
                this.machineNameField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3074")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://monitorservice.example/")]
    public class ClientUpdatePacketRtn {
        
        private string statusField;

        private string checksumField;

        private byte[] bytestreamField;
        
        public string status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }

        public string checksum {
            get {
                return this.checksumField;
            }
            set {
                this.checksumField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] bytestream {
            get {
                return this.bytestreamField;
            }
            set {
                this.bytestreamField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3074")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://monitorservice.example/")]
    public class ClientUpdatePacket {
        
        private string accountIdField;
        
        private string customerIdField;
        
        private string locationIdField;
        
        private string machineNameField;
        
        private string fileField;
        
        private int iVersionMajorField;
        
        private int iVersionMinorField;
        
        public string accountId {
            get {
                return this.accountIdField;
            }
            set {
                this.accountIdField = value;
            }
        }
        
        public string customerId {
            get {
                return this.customerIdField;
            }
            set {
                this.customerIdField = value;
            }
        }
        
        public string locationId {
            get {
                return this.locationIdField;
            }
            set {
                this.locationIdField = value;
            }
        }
        
        public string machineName {
            get {
                return this.machineNameField;
            }
            set {
                this.machineNameField = value;
            }
        }
        
        public string @file {
            get {
                return this.fileField;
            }
            set {
                this.fileField = value;
            }
        }
        
        public int iVersionMajor {
            get {
                return this.iVersionMajorField;
            }
            set {
                this.iVersionMajorField = value;
            }
        }
        
        public int iVersionMinor {
            get {
                return this.iVersionMinorField;
            }
            set {
                this.iVersionMinorField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3074")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://monitorservice.example/")]
    public class PingPacketRtn {
        
        private string statusField;
        
        private short pollField;
        
        private string newUrlField;
        
        private bool bCheckUpdatesField;
        
        private bool bForceUpdatesField;
        
        public string status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        public short poll {
            get {
                return this.pollField;
            }
            set {
                this.pollField = value;
            }
        }
        
        public string newUrl {
            get {
                return this.newUrlField;
            }
            set {
                this.newUrlField = value;
            }
        }
        
        public bool bCheckUpdates {
            get {
                return this.bCheckUpdatesField;
            }
            set {
                this.bCheckUpdatesField = value;
            }
        }
        
        public bool bForceUpdates {
            get {
                return this.bForceUpdatesField;
            }
            set {
                this.bForceUpdatesField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3074")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://monitorservice.example/")]
    public class PingPacket {
        
        private string accountIdField;
        
        private string customerIdField;
        
        private string locationIdField;
        
        private string machineNameField;
        
        private short pollField;
        
        private bool bNewValuesField;
        
        public string accountId {
            get {
                return this.accountIdField;
            }
            set {
                this.accountIdField = value;
            }
        }
        
        public string customerId {
            get {
                return this.customerIdField;
            }
            set {
                this.customerIdField = value;
            }
        }
        
        public string locationId {
            get {
                return this.locationIdField;
            }
            set {
                this.locationIdField = value;
            }
        }
        
        public string machineName {
            get {
                return this.machineNameField;
            }
            set {
                this.machineNameField = value;
            }
        }
        
        public short poll {
            get {
                return this.pollField;
            }
            set {
                this.pollField = value;
            }
        }
        
        public bool bNewValues {
            get {
                return this.bNewValuesField;
            }
            set {
                this.bNewValuesField = value;
            }
        }
    }
}
