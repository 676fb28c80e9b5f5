/*
 * Declares COM-visible interfaces for late-bound clients: one drives a payment terminal component
 * in the MTN namespace, the others a reporting, email and messaging component in FRCom. The MTN
 * interface takes its inputs as properties and exposes parameterless methods that return bool, so
 * a caller sets properties and then invokes the action. The report interface returns further
 * interfaces for components, queries, databases and print options, so a client can walk from the
 * report into its objects.
 */
using System;
using System.Runtime.InteropServices;

namespace MTN
{
    /// <summary>
    /// This is a dispatch-only interface, so clients reach members only through IDispatch by
    /// DispId. Renumbering or reusing an id changes which member an existing late-bound caller
    /// hits.
    /// </summary>
    [ComVisible(true)]
    [Guid("13101006-BCF7-4af0-9311-802F8DCF67FD")]
    [InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface _MTN_V4
     {
        [DispId(1)]
        string terminalId { get; set; }
        [DispId(2)]
        string activationCode { get; set; }
        [DispId(3)]
        string serialNumber { get; set; }
        /// <summary>
        /// Takes no arguments, so the values it works on must already be set through this
        /// interface's properties or held by the implementing object.
        /// </summary>
        [DispId(4)]
        bool AcyncActivate();
        [DispId(5)]
        int invoiceProcessId { get; set; }
        [DispId(6)]
        int invoiceAmount { get; set; }
       [DispId(7)]
        bool AcyncCreateInvoice();
        [DispId(8)]
        string userPhone { get; set; }
        [DispId(9)]
        string userCode { get; set; }
        [DispId(10)]
        string BillID { get; set; }
        [DispId(11)]
        bool InitiatePayment();
        [DispId(12)]
        bool ConfirmPayment();
        [DispId(13)]
        string PrivateKeyBase64 { get; set; }
        [DispId(14)]
        long paymentOperationNumber { get; set; }
        [DispId(15)]
        bool RefundInit();
        [DispId(16)]
        int RefundInvoice { get; set; }
        [DispId(17)]
        bool RefundConfirm();


    }
}

namespace FRCom
{

    /// <summary>
    /// Declared without Guid or InterfaceType, so the runtime generates its interface id from the
    /// type and treats it as a dual interface, reachable by vtable as well as by DispId.
    /// </summary>
    [ComVisible(true)]
    public interface _EmailRec
    { 
        [DispId(1)]
        string EmailAddress {get; set;}
        [DispId(2)]
        string EmailPassword { get; set;}
        [DispId(3)]
        string HostEmail { get; set;}
        [DispId(4)]
        int PortEmail{ get; set;}
        [DispId(5)]
        bool UseSSL { get; set;}
        [DispId(6)]
        string SenderEmail { get; set;}
        [DispId(7)]
        string MessageTemplate { get; set;}
        [DispId(8)]
        string Subject { get; set;}
        [DispId(9)]
        string MessageBody{ get; set;}
        [DispId(10)]
        string CredentialPassword { get; set; }


    }
    [ComVisible(true)]
    [Guid("13101006-BCF7-4af0-9311-802F8DCF67FC")]
    [InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface _FReport
    {
        [DispId(1)]
        void AddVariable(string Param, string Value, string Value1);
        [DispId(2)]
        void LoadReportFromFile(string sFullPath);
        /// <summary>
        /// Returns another _IfrxComponent, whose own FindObject lets the lookup continue inside the
        /// found object.
        /// </summary>
        [DispId(4)]
        _IfrxComponent FindObject(string name);
        [DispId(5)]
        void ShowReport();
        [DispId(6)]
        void DesignReportEx(bool Modal, bool MDIChild, long ParentWindowHandle);
        [DispId(7)]
        void PrintReport(string strPrintDeviceName, bool PrintDirectly);
        [DispId(8)]
		long ClearReport();
        [DispId(9)]
        void ClearDatasets();
        [DispId(10)]
        IfrxADODatabase FindDatabase(string ObjectName);
        [DispId(11)]
        _IfrxComponent CreateReportObjectEx(_IfrxComponent ParentObject, string ObjectType, string Name);
        [DispId(12)]
        _IfrxADOQuery FindQuery(string ObjectName);
        [DispId(13)]
        bool SelectDataset(bool Selected, _IfrxADOQuery DataSet);
        [DispId(14)]
        void PrepareReport(bool ClearLastReport);
        [DispId(15)]
        void SaveReportToFile(string FileName);
        /// <summary>
        /// Has no DispId, so the runtime assigns one automatically when it builds the dispatch
        /// table.
        /// </summary>
        void DeleteCategory(string Name);
        [DispId(17)]
        long MainWindowHandle { get; set; }
        [DispId(18)]
        _IfrxPrintOptions PrintOptions { get; set; }
        [DispId(20)]
        void SetImageLocation(string LogoName, string LogoPath);
        [DispId(21)]
        void PutMemo(string MemoName, string MemoValue);
        /// <summary>
        /// Both Emailobj and SendEmailMessage use _EmailRec, so a client can fill one record and
        /// pass it to the send call.
        /// </summary>
        [DispId(22)]
        _EmailRec Emailobj { get; set; }
        [DispId(23)]
        string SendEmailMessage(_EmailRec EmailRec);
        [DispId(24)]
        string Create_PDF_from_FRX(string frx_filepath);
        [DispId(25)]
        string Ultramsg_WhatsAppSendDocument(string instanceId, string token, string SendToMobile, string CaptionOrBody, string filename);
        [DispId(26)]
        bool IsSuccessfull { get; set; }
        [DispId(27)]
        string docBufferorPath { get; set; }

    }

    /// <summary>
    /// The Put and Get members are plain methods rather than properties, so clients call them
    /// instead of assigning.
    /// </summary>
    public interface _IfrxADODatabase
{
		[DispId(1)]
		void PutConnected(bool Value);
		[DispId(2)]
		void PutConnectionString(string sConnStr);
		[DispId(3)]
		void PutLoginPrompt(bool Value);
		[DispId(4)]
		bool GetConnected();
	}

	public interface _IfrxADOQuery
{
		[DispId(1)]
		void PutName(string Value);
		[DispId(2)]
		void PutDatabase(_IfrxADODatabase Value);
		[DispId(3)]
		string Query { get; set; }
		[DispId(4)]
		string DataSet { get; set; }
	}

	public interface _IfrxADOTable
{
	[DispId(1)]
		IfrxADODatabase Database {get; set;}
	}

	/// <summary>
	/// In C#, long is 64-bit, so position and size values cross COM as 64-bit integers.
	/// </summary>
	[ComVisible(true)]
	public  interface _IfrxComponent
    {
			[DispId(1)]
			long Left { get; set;}
			[DispId(2)]
			long Top { get; set;}
			[DispId(3)]
			long Height { get; set;}
			[DispId(4)]
			long Width { get; set;}
			[DispId(5)]
			_IfrxComponent FindObject(string name);
	}

	public interface _IfrxMemoView
    {
			[DispId(1)]
			string Memo { get; set;}
		}

	public interface _IfrxPictureView
	{
		[DispId(1)]
		string FileLink { get; set; }
	}

	/// <summary>
	/// None of these members carries a DispId, so their dispatch ids come from the runtime's
	/// automatic assignment.
	/// </summary>
	public interface _IfrxPrintOptions
	{
		string Printer { get; set;}
		_frxPrintPages PrintPages { get; set;}
		int Copies{ get; set;}
		bool ShowDialog{ get; set;}
	}

	/// <summary>
	/// This interface and the ones after it declare no members, so a reference typed as one of them
	/// exposes nothing callable through it.
	/// </summary>
	public interface _IfrxDataSet
	{
	}

	public interface _frxPrintPages
	{
	}

	public interface _IfrxReportPage
	{
	}

	public interface IFrxHijriDate
	{
	}

	public interface IFrxCArbTafkit
	{
	}

	public interface IFrxCEngTafkit
	{
	}
}
