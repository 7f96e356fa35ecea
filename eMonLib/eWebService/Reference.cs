namespace eMonLib.eWebService {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3074")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="eWebServiceSoap", Namespace="http://emonwebservice.com/")]
    public partial class eWebService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public eWebService() {
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://emonwebservice.com/Ping", RequestNamespace="http://emonwebservice.com/", ResponseNamespace="http://emonwebservice.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public PingPacketRtn Ping(PingPacket packet) {
            object[] results = this.Invoke("Ping", new object[] {
                        packet});
            return ((PingPacketRtn)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://emonwebservice.com/SystemInfo", RequestNamespace="http://emonwebservice.com/", ResponseNamespace="http://emonwebservice.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public SystemPacketRtn SystemInfo(SystemPacket packet) {
            object[] results = this.Invoke("SystemInfo", new object[] {
                        packet});
            return ((SystemPacketRtn)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://emonwebservice.com/DriveInfo", RequestNamespace="http://emonwebservice.com/", ResponseNamespace="http://emonwebservice.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public DrivePacketRtn DriveInfo(DrivePacket packet) {
            object[] results = this.Invoke("DriveInfo", new object[] {
                        packet});
            return ((DrivePacketRtn)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://emonwebservice.com/SqlInfo_V2", RequestNamespace="http://emonwebservice.com/", ResponseNamespace="http://emonwebservice.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public SqlInfoPacketRtn SqlInfo_V2(SqlInfoPacket_V2 packet) {
            object[] results = this.Invoke("SqlInfo_V2", new object[] {
                        packet});
            return ((SqlInfoPacketRtn)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://emonwebservice.com/SqlDb", RequestNamespace="http://emonwebservice.com/", ResponseNamespace="http://emonwebservice.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public SqlDbPacketRtn SqlDb(SqlDbPacket packet) {
            object[] results = this.Invoke("SqlDb", new object[] {
                        packet});
            return ((SqlDbPacketRtn)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://emonwebservice.com/SqlJob", RequestNamespace="http://emonwebservice.com/", ResponseNamespace="http://emonwebservice.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public SqlJobPacketRtn SqlJob(SqlJobPacket packet) {
            object[] results = this.Invoke("SqlJob", new object[] {
                        packet});
            return ((SqlJobPacketRtn)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://emonwebservice.com/BuexPoll", RequestNamespace="http://emonwebservice.com/", ResponseNamespace="http://emonwebservice.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public BuexPacketRtn BuexPoll(BuexPacket packet) {
            object[] results = this.Invoke("BuexPoll", new object[] {
                        packet});
            return ((BuexPacketRtn)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://emonwebservice.com/Notify", RequestNamespace="http://emonwebservice.com/", ResponseNamespace="http://emonwebservice.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public NotifyPacketRtn Notify(NotifyPacket packet) {
            object[] results = this.Invoke("Notify", new object[] {
                        packet});
            return ((NotifyPacketRtn)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://emonwebservice.com/EventLogsToPoll", RequestNamespace="http://emonwebservice.com/", ResponseNamespace="http://emonwebservice.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public EventLogsToPollPacketRtn EventLogsToPoll(EventLogsToPollPacket packet) {
            object[] results = this.Invoke("EventLogsToPoll", new object[] {
                        packet});
            return ((EventLogsToPollPacketRtn)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://emonwebservice.com/Files", RequestNamespace="http://emonwebservice.com/", ResponseNamespace="http://emonwebservice.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public FilesPacketRtn Files(FilesPacket packet) {
            object[] results = this.Invoke("Files", new object[] {
                        packet});
            return ((FilesPacketRtn)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://emonwebservice.com/ClientUpdate", RequestNamespace="http://emonwebservice.com/", ResponseNamespace="http://emonwebservice.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ClientUpdatePacketRtn ClientUpdate(ClientUpdatePacket packet) {
            object[] results = this.Invoke("ClientUpdate", new object[] {
                        packet});
            return ((ClientUpdatePacketRtn)(results[0]));
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3074")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://emonwebservice.com/")]
    public partial class DrivePacketRtn {
        
        private string statusField;
        
        private short pollField;
        
        private short changePollField;
        
        private short changePercentField;
        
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
        
        public short changePercent {
            get {
                return this.changePercentField;
            }
            set {
                this.changePercentField = value;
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
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://emonwebservice.com/")]
    public partial class FilesPacketRtn {
        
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
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://emonwebservice.com/")]
    public partial class FilesPacket {
        
        private string accountIdField;
        
        private string customerIdField;
        
        private string locationIdField;
        
        private string machineNameField;
        
        private string id1Field;
        
        private string descriptionField;
        
        private short pollField;
        
        private short changePollField;
        
        private bool bNewValuesField;
        
        private string statusField;
        
        private int fileCountField;
        
        private int errorCountField;
        
        private int alertLevelField;
        
        private string[] filesField;
        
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
        
        public string id1 {
            get {
                return this.id1Field;
            }
            set {
                this.id1Field = value;
            }
        }
        
        public string description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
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
        
        public string status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        public int fileCount {
            get {
                return this.fileCountField;
            }
            set {
                this.fileCountField = value;
            }
        }
        
        public int errorCount {
            get {
                return this.errorCountField;
            }
            set {
                this.errorCountField = value;
            }
        }
        
        public int alertLevel {
            get {
                return this.alertLevelField;
            }
            set {
                this.alertLevelField = value;
            }
        }
        
        public string[] files {
            get {
                return this.filesField;
            }
            set {
                this.filesField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3074")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://emonwebservice.com/")]
    public partial class NotifyPacketRtn {
        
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
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://emonwebservice.com/")]
    public partial class NotifyPacket {
        
        private string accountIdField;
        
        private string customerIdField;
        
        private string locationIdField;
        
        private string machineNameField;
        
        private string id1Field;
        
        private short pollField;
        
        private short changePollField;
        
        private bool bNewValuesField;
        
        private string sMessageField;
        
        private int iAlertLevelField;
        
        private int iCountField;
        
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
        
        public string id1 {
            get {
                return this.id1Field;
            }
            set {
                this.id1Field = value;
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
        
        public string sMessage {
            get {
                return this.sMessageField;
            }
            set {
                this.sMessageField = value;
            }
        }
        
        public int iAlertLevel {
            get {
                return this.iAlertLevelField;
            }
            set {
                this.iAlertLevelField = value;
            }
        }
        
        public int iCount {
            get {
                return this.iCountField;
            }
            set {
                this.iCountField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3074")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://emonwebservice.com/")]
    public partial class BuexPacketRtn {
        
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
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://emonwebservice.com/")]
    public partial class BuexPacket {
        
        private string accountIdField;
        
        private string customerIdField;
        
        private string locationIdField;
        
        private string machineNameField;
        
        private string id1Field;
        
        private string jobNameField;
        
        private short pollField;
        
        private short changePollField;
        
        private bool bNewValuesField;
        
        private System.DateTime dtJobLastRunField;
        
        private int iJobStatusField;
        
        private int iErrorCodeField;
        
        private long lSizeinBytesField;
        
        private int iRateMbMinField;
        
        private long lNumFilesField;
        
        private long lNumDirsField;
        
        private int iSkippedFilesField;
        
        private int iCorruptFilesField;
        
        private int iInUseFilesField;
        
        private string statusField;
        
        private string finalErrorDescField;
        
        private int iMissedBackupsField;
        
        private double dVersionField;
        
        private int iAlertSkippedField;
        
        private int iAlertInUseField;
        
        private int iAlertCorruptField;
        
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
        
        public string id1 {
            get {
                return this.id1Field;
            }
            set {
                this.id1Field = value;
            }
        }
        
        public string jobName {
            get {
                return this.jobNameField;
            }
            set {
                this.jobNameField = value;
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
        
        public System.DateTime dtJobLastRun {
            get {
                return this.dtJobLastRunField;
            }
            set {
                this.dtJobLastRunField = value;
            }
        }
        
        public int iJobStatus {
            get {
                return this.iJobStatusField;
            }
            set {
                this.iJobStatusField = value;
            }
        }
        
        public int iErrorCode {
            get {
                return this.iErrorCodeField;
            }
            set {
                this.iErrorCodeField = value;
            }
        }
        
        public long lSizeinBytes {
            get {
                return this.lSizeinBytesField;
            }
            set {
                this.lSizeinBytesField = value;
            }
        }
        
        public int iRateMbMin {
            get {
                return this.iRateMbMinField;
            }
            set {
                this.iRateMbMinField = value;
            }
        }
        
        public long lNumFiles {
            get {
                return this.lNumFilesField;
            }
            set {
                this.lNumFilesField = value;
            }
        }
        
        public long lNumDirs {
            get {
                return this.lNumDirsField;
            }
            set {
                this.lNumDirsField = value;
            }
        }
        
        public int iSkippedFiles {
            get {
                return this.iSkippedFilesField;
            }
            set {
                this.iSkippedFilesField = value;
            }
        }
        
        public int iCorruptFiles {
            get {
                return this.iCorruptFilesField;
            }
            set {
                this.iCorruptFilesField = value;
            }
        }
        
        public int iInUseFiles {
            get {
                return this.iInUseFilesField;
            }
            set {
                this.iInUseFilesField = value;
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
        
        public string FinalErrorDesc {
            get {
                return this.finalErrorDescField;
            }
            set {
                this.finalErrorDescField = value;
            }
        }
        
        public int iMissedBackups {
            get {
                return this.iMissedBackupsField;
            }
            set {
                this.iMissedBackupsField = value;
            }
        }
        
        public double dVersion {
            get {
                return this.dVersionField;
            }
            set {
                this.dVersionField = value;
            }
        }
        
        public int iAlertSkipped {
            get {
                return this.iAlertSkippedField;
            }
            set {
                this.iAlertSkippedField = value;
            }
        }
        
        public int iAlertInUse {
            get {
                return this.iAlertInUseField;
            }
            set {
                this.iAlertInUseField = value;
            }
        }
        
        public int iAlertCorrupt {
            get {
                return this.iAlertCorruptField;
            }
            set {
                this.iAlertCorruptField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3074")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://emonwebservice.com/")]
    public partial class SqlJobPacketRtn {
        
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
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://emonwebservice.com/")]
    public partial class SqlJobPacket {
        
        private string accountIdField;
        
        private string customerIdField;
        
        private string locationIdField;
        
        private string machineNameField;
        
        private string id1Field;
        
        private string jobNameField;
        
        private short pollField;
        
        private short changePollField;
        
        private bool bNewValuesField;
        
        private string statusField;
        
        private string jobDescriptionField;

        private string jobMessageField;

        private int iRunStatusField;
        
        private System.DateTime dtJobLastRunField;
        
        private string runDurationField;
        
        private System.DateTime dtCreatedField;
        
        private System.DateTime dtModifiedField;
        
        private System.DateTime dtNextRunField;

        private int iVersionNumberField;
        
        private int iMissedRunsField;
        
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
        
        public string id1 {
            get {
                return this.id1Field;
            }
            set {
                this.id1Field = value;
            }
        }
        
        public string jobName {
            get {
                return this.jobNameField;
            }
            set {
                this.jobNameField = value;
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

        public string status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        public string jobDescription {
            get {
                return this.jobDescriptionField;
            }
            set {
                this.jobDescriptionField = value;
            }
        }

        public string jobMessage
        {
            get
            {
                return this.jobMessageField;
            }
            set
            {
                this.jobMessageField = value;
            }
        }
        
        public int iRunStatus {
            get {
                return this.iRunStatusField;
            }
            set {
                this.iRunStatusField = value;
            }
        }
        
        public System.DateTime dtJobLastRun {
            get {
                return this.dtJobLastRunField;
            }
            set {
                this.dtJobLastRunField = value;
            }
        }
        
        public string runDuration {
            get {
                return this.runDurationField;
            }
            set {
                this.runDurationField = value;
            }
        }
        
        public System.DateTime dtCreated {
            get {
                return this.dtCreatedField;
            }
            set {
                this.dtCreatedField = value;
            }
        }
        
        public System.DateTime dtModified {
            get {
                return this.dtModifiedField;
            }
            set {
                this.dtModifiedField = value;
            }
        }
        
        public System.DateTime dtNextRun {
            get {
                return this.dtNextRunField;
            }
            set {
                this.dtNextRunField = value;
            }
        }
        
        public int iVersionNumber {
            get {
                return this.iVersionNumberField;
            }
            set {
                this.iVersionNumberField = value;
            }
        }
        
        public int iMissedRuns {
            get {
                return this.iMissedRunsField;
            }
            set {
                this.iMissedRunsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3074")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://emonwebservice.com/")]
    public partial class SqlDbPacketRtn {
        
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
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://emonwebservice.com/")]
    public partial class SqlDbPacket {
        
        private string accountIdField;
        
        private string customerIdField;
        
        private string locationIdField;
        
        private string machineNameField;
        
        private string id1Field;
        
        private string dbNameField;
        
        private short pollField;
        
        private short changePollField;
        
        private bool bNewValuesField;
        
        private System.DateTime dtDbBackupField;
        
        private System.DateTime dtLogBackupField;
        
        private string recoveryModeField;
        
        private string statusField;
        
        private int missedBackupsField;
        
        private int missedTlogsField;
        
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
        
        public string id1 {
            get {
                return this.id1Field;
            }
            set {
                this.id1Field = value;
            }
        }
        
        public string dbName {
            get {
                return this.dbNameField;
            }
            set {
                this.dbNameField = value;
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
        
        public System.DateTime dtDbBackup {
            get {
                return this.dtDbBackupField;
            }
            set {
                this.dtDbBackupField = value;
            }
        }
        
        public System.DateTime dtLogBackup {
            get {
                return this.dtLogBackupField;
            }
            set {
                this.dtLogBackupField = value;
            }
        }
        
        public string recoveryMode {
            get {
                return this.recoveryModeField;
            }
            set {
                this.recoveryModeField = value;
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
        
        public int missedBackups {
            get {
                return this.missedBackupsField;
            }
            set {
                this.missedBackupsField = value;
            }
        }
        
        public int missedTlogs {
            get {
                return this.missedTlogsField;
            }
            set {
                this.missedTlogsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3074")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://emonwebservice.com/")]
    public partial class SqlInfoPacketRtn {
        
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
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://emonwebservice.com/")]
    public partial class SqlInfoPacket {
        
        private string accountIdField;
        
        private string customerIdField;
        
        private string locationIdField;
        
        private string machineNameField;
        
        private string id1Field;
        
        private short pollField;
        
        private short changePollField;
        
        private bool bNewValuesField;
        
        private string connectionStringField;
        
        private string statusField;
        
        private string productVersionField;
        
        private string productLevelField;
        
        private string editionField;
        
        private bool fullTextInstalledField;
        
        private string licenseTypeField;
        
        private int numberOfLicensesField;
        
        private string serverNameField;
        
        private string versionField;
        
        private string serviceNameField;
        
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
        
        public string id1 {
            get {
                return this.id1Field;
            }
            set {
                this.id1Field = value;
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
        
        public string connectionString {
            get {
                return this.connectionStringField;
            }
            set {
                this.connectionStringField = value;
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
        
        public string productVersion {
            get {
                return this.productVersionField;
            }
            set {
                this.productVersionField = value;
            }
        }
        
        public string productLevel {
            get {
                return this.productLevelField;
            }
            set {
                this.productLevelField = value;
            }
        }
        
        public string edition {
            get {
                return this.editionField;
            }
            set {
                this.editionField = value;
            }
        }
        
        public bool fullTextInstalled {
            get {
                return this.fullTextInstalledField;
            }
            set {
                this.fullTextInstalledField = value;
            }
        }
        
        public string licenseType {
            get {
                return this.licenseTypeField;
            }
            set {
                this.licenseTypeField = value;
            }
        }
        
        public int numberOfLicenses {
            get {
                return this.numberOfLicensesField;
            }
            set {
                this.numberOfLicensesField = value;
            }
        }
        
        public string serverName {
            get {
                return this.serverNameField;
            }
            set {
                this.serverNameField = value;
            }
        }
        
        public string version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        public string serviceName {
            get {
                return this.serviceNameField;
            }
            set {
                this.serviceNameField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3074")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://emonwebservice.com/")]
    public partial class SqlInfoPacket_V2 {
        
        private string accountIdField;
        
        private string customerIdField;
        
        private string locationIdField;
        
        private string machineNameField;
        
        private string id1Field;
        
        private short pollField;
        
        private short changePollField;
        
        private bool bNewValuesField;
        
        private string connectionStringField;
        
        private string statusField;
        
        private string productVersionField;
        
        private string productLevelField;
        
        private string editionField;
        
        private bool fullTextInstalledField;
        
        private string licenseTypeField;
        
        private int numberOfLicensesField;
        
        private string serverNameField;
        
        private string versionField;
        
        private string serviceNameField;
        
        private string dbinfoField;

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
        
        public string id1 {
            get {
                return this.id1Field;
            }
            set {
                this.id1Field = value;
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
        
        public string connectionString {
            get {
                return this.connectionStringField;
            }
            set {
                this.connectionStringField = value;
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
        
        public string productVersion {
            get {
                return this.productVersionField;
            }
            set {
                this.productVersionField = value;
            }
        }
        
        public string productLevel {
            get {
                return this.productLevelField;
            }
            set {
                this.productLevelField = value;
            }
        }
        
        public string edition {
            get {
                return this.editionField;
            }
            set {
                this.editionField = value;
            }
        }
        
        public bool fullTextInstalled {
            get {
                return this.fullTextInstalledField;
            }
            set {
                this.fullTextInstalledField = value;
            }
        }
        
        public string licenseType {
            get {
                return this.licenseTypeField;
            }
            set {
                this.licenseTypeField = value;
            }
        }
        
        public int numberOfLicenses {
            get {
                return this.numberOfLicensesField;
            }
            set {
                this.numberOfLicensesField = value;
            }
        }
        
        public string serverName {
            get {
                return this.serverNameField;
            }
            set {
                this.serverNameField = value;
            }
        }
        
        public string version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        public string serviceName {
            get {
                return this.serviceNameField;
            }
            set {
                this.serviceNameField = value;
            }
        }
        
        public string dbinfo {
            get {
                return this.dbinfoField;
            }
            set {
                this.dbinfoField = value;
            }
        }
    }
}
