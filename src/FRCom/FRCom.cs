/*
 * Exposes FastReport to a native host as a COM automation class. The host loads a report template,
 * sets parameters and text, and binds SQL Server query results. It can then show, design or print
 * the report, export it to PDF, email it, or send it through an HTTP messaging API. A connection
 * string given to IfrxADODatabase.PutConnectionString lands in the static FReport.ConnStr and a
 * shared MsSqlDataConnection, and SelectDataset reads both when it fills and registers data.
 * ShowReport, DesignReportEx, PrintReport, SendEmailMessage and the PDF export dispose the report
 * and leave it null, so LoadReportFromFile or GetReport must run before the next output call.
 */
using FastReport;
using FastReport.Data;
using FastReport.Export;
using FastReport.Export.Pdf;
using FastReport.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
namespace FRCom
{
		/// <summary>
		/// COM-visible entry point created by the host through its ProgId. Each public method works
		/// on the single report held in _frxReport. The working methods log through FRLogger and
		/// show failures in a message box instead of rethrowing them to the COM caller.
		/// </summary>
		[Guid("9F83AE6A-3B7E-4468-91FE-0151FF1FC390")]
		[ClassInterface(ClassInterfaceType.AutoDispatch)]
		[ProgId("FRCom.FReport")]
		[ComVisible(true)]
		public class FReport : _FReport
		{
			/// <summary>
			/// Set by every constructor call, so it is the most recently created FReport. The
			/// static FRX_Report property reads and writes that instance's report only, even when
			/// several instances exist.
			/// </summary>
			private static FReport _instance;
			private FastReport.Report _frxReport;
			/// <summary>
			/// Yields null before any FReport has been constructed. The private setter does nothing
			/// in that case.
			/// </summary>
			public static FastReport.Report FRX_Report
			{
				get { return _instance?._frxReport; }
				private set
				{
					if (_instance != null)
						_instance._frxReport = value;
				}
			}
			/// <summary>
			/// SelectDataset resets this and count1 to zero on each call. count tallies the tables
			/// it scans, and count1 the matching tables it updates, which is at most 1 because the
			/// loop breaks on the first match.
			/// </summary>
			public static int count = 0;
			public static int count1 = 0;
			public _EmailRec Emailobj { get; set; }
			public long MainWindowHandle { get; set; }
			public bool IsSuccessfull { get; set; } = false;
			public _IfrxPrintOptions PrintOptions { get; set; }
			/// <summary>
			/// Shared by all instances and written by IfrxADODatabase.PutConnectionString. While it
			/// is empty, SelectDataset returns false without touching the report.
			/// </summary>
			public static string ConnStr = "";
			/// <summary>
			/// Template path from the last LoadReportFromFile. SendEmailMessage writes its PDF
			/// beside it with the extension swapped, e.g. C:\r\inv.frx becomes C:\r\inv.pdf.
			/// </summary>
			public static string filepath = "";
			/// <summary>
			/// Holds an output path, an https URL or base64 file content. Create_PDF_from_FRX_Async
			/// sets it to the PDF path, and Ultramsg_WhatsAppSendDocument sends a document when it
			/// is non-empty and then clears it.
			/// </summary>
			public string docBufferorPath { get; set; } = "";
			public FReport()
			{
				FRLogger.Start("FReport.Constructor", "");
				// Assigned before the try block, so the static accessor points at this instance
				// even if creating the report fails.
				_instance = this;
				try
				{
					_frxReport = new FastReport.Report();
					Emailobj = new EmailRec();
					FRLogger.End("FReport.Constructor", true, "");
				}
				catch (System.Exception e)
				{
					FRLogger.Error("FReport.Constructor", e, "");
					FRMessageBox.Information("exception FReport " + string.Format("{0} ", e.Message) +
						string.Format("{0} {1}", (e.InnerException != null ? e.InnerException.Message : ""),
						 e.StackTrace));
				}
			}
			/// <summary>
			/// Clears the first connection's DataSet and Tables, then disposes the report. The
			/// finally block always installs a fresh Report, so _frxReport is never null
			/// afterwards, even when disposal throws.
			/// </summary>
			private void ResetReport()
			{
				try
				{
					if (_frxReport != null)
					{
						if (_frxReport.Dictionary?.Connections?.Count > 0)
						{
							_frxReport.Dictionary.Connections[0]?.DataSet?.Clear();
							_frxReport.Dictionary.Connections[0]?.Tables?.Clear();
						}
						_frxReport.Dispose();
						_frxReport = null;
					}
				}
				catch (System.Exception e)
				{
					FRLogger.Error("ResetReport", e);			}
finally
{
	_frxReport = new FastReport.Report();
}
}
		/// <summary>
		/// Returns a new empty report, discarding any loaded template, parameters and data.
		/// </summary>
		public FastReport.Report GetReport()
		{
			FRLogger.Start("GetReport");
			try
			{
				ResetReport();
				FRLogger.End("GetReport", true);
				return _frxReport;
			}
			catch (System.Exception e)
			{
				FRLogger.Error("GetReport", e);
				FRMessageBox.Information("exception GetReport " + string.Format("{0} ", e.Message) +
				string.Format("{0} {1}", (e.InnerException != null ? e.InnerException.Message : ""),
				 e.StackTrace));
				return null;
			}
		}
		/// <summary>
		/// The parameter's name comes from Value, and both its Value and Expression come from
		/// Value1; Param is only written to the log. A parameter that already exists under that
		/// name is overwritten rather than added twice.
		/// </summary>
		public void AddVariable(string Param, string Value, string Value1)
		{
			FRLogger.Start("AddVariable", string.Format("Param={0} | Value={1} | Value1={2}", Param, Value, Value1));
			try
			{
				var existingParam = _frxReport.Parameters.FindByName(Value);
				if (existingParam != null)
				{
					existingParam.Value = Value1;
					existingParam.Expression = Value1;
					FRLogger.Info("AddVariable", string.Format("Updated existing parameter: {0}", Value));
				}
				else
				{
					var newParam = new FastReport.Data.Parameter { Name = Value, Value = Value1, Expression = Value1 };
					_frxReport.Parameters.Add(newParam);
					FRLogger.Info("AddVariable", string.Format("Created new parameter: {0}", Value));
				}
				FRLogger.End("AddVariable", true);
			}
			catch (System.Exception e)
			{
				FRLogger.Error("AddVariable", e, string.Format("Param={0} | Value={1} | Value1={2}", Param, Value, Value1));
				FRMessageBox.Information("exception AddVariable " + string.Format("{0} ", e.Message) +
				string.Format("{0} {1}", (e.InnerException != null ? e.InnerException.Message : ""),
				 e.StackTrace));
			}
		}
		public void LoadReportFromFile(string sFullPath)
		{
			FRLogger.Start("LoadReportFromFile", string.Format("Path={0}", sFullPath));
			try
			{
				// Recorded before loading, so filepath holds the new path even if Load then fails.
				filepath = sFullPath;
				// Reset first so the template loads into a fresh, non-null report. This also
				// revives the report after an earlier output call disposed it.
				ResetReport();
				_frxReport.Load(sFullPath);
				FRLogger.End("LoadReportFromFile", true, string.Format("Path={0}", sFullPath));
			}
			catch (System.Exception e)
			{
				FRLogger.Error("LoadReportFromFile", e, string.Format("Path={0}", sFullPath));
				FRMessageBox.Information("exception LoadReportFromFile " + string.Format("{0} ", e.Message) +
				string.Format("{0} {1}", (e.InnerException != null ? e.InnerException.Message : ""),
				 e.StackTrace));
			}
		}
		public _IfrxComponent FindObject(string name)
		{
			return new IfrxComponent();
		}
		public void SetImageLocation(string LogoName, string LogoPath)
		{
			FRLogger.Start("SetImageLocation", string.Format("LogoName={0} | LogoPath={1}", LogoName, LogoPath));
			try
			{
				// Only a PictureObject takes the new location. A missing name, or an object of
				// another type, just logs a warning.
				if (_frxReport.FindObject(LogoName) is FastReport.PictureObject pictureObject)
				{
					pictureObject.ImageLocation = LogoPath;
					FRLogger.End("SetImageLocation", true, string.Format("LogoName={0}", LogoName));
				}
				else
				{
					FRLogger.Warning("SetImageLocation", string.Format("Object not found: {0}", LogoName));
				}
			}
			catch (System.Exception e)
			{
				FRLogger.Error("SetImageLocation", e, string.Format("LogoName={0} | LogoPath={1}", LogoName, LogoPath));
				FRMessageBox.Information("exception SetImageLocation " + string.Format("{0} ", e.Message) +
				string.Format("{0} {1}", (e.InnerException != null ? e.InnerException.Message : ""),
				e.StackTrace));
			}
		}
		public void PutMemo(string MemoName, string MemoValue)
		{
			FRLogger.Start("PutMemo", string.Format("MemoName={0}", MemoName));
			try
			{
				// A memo is created only when no TextObject has that name. An existing memo keeps
				// its text, and MemoValue is then ignored.
				if (!(_frxReport.FindObject(MemoName) is FastReport.TextObject memoObject))
				{
					memoObject = new FastReport.TextObject()
					{
						Name = MemoName,
						Text = MemoValue
					};
					// The new memo is attached to the title band of Page1, and only when objects
					// named ReportTitle1 and Page1 both exist. Otherwise the memo is built but
					// never added to the report.
					if (_frxReport.FindObject("ReportTitle1") is FastReport.ReportTitleBand reportTitle)
					{
						if (_frxReport.FindObject("Page1") is FastReport.ReportPage page)
							page.ReportTitle.Objects.Add(memoObject);
						FRLogger.End("PutMemo", true, string.Format("Added MemoName={0}", MemoName));
					}
					else
					{
						FRLogger.Warning("PutMemo", "ReportTitle1 not found, memo not added");
					}
				}
				else
				{
					FRLogger.Info("PutMemo", string.Format("Object already exists: {0}", MemoName));
				}
			}
			catch (System.Exception e)
			{
				FRLogger.Error("PutMemo", e, string.Format("MemoName={0} | MemoValue={1}", MemoName, MemoValue));
				FRMessageBox.Information(string.Format("exception PutMemo {0} MemoName:{1} MemoValue:{2}", e.Message, MemoName, MemoValue));
			}
		}
		public void ShowReport()
		{
			FRLogger.Start("ShowReport");
			try
			{
				_frxReport.Show();
				FRLogger.End("ShowReport", true);
			}
			catch (System.Exception e)
			{
				FRLogger.Error("ShowReport", e);
				FRMessageBox.Information("exception ShowReport " + string.Format("{0} ", e.Message) +
				string.Format("{0} {1}", (e.InnerException != null ? e.InnerException.Message : ""),
				 e.StackTrace));
			}
			finally
			{
				// Runs whether or not Show failed, so _frxReport is null afterwards and the
				// template must be reloaded.
				SafeDisposeReport("ShowReport");
			}
		}
		/// <summary>
		/// Modal, MDIChild and ParentWindowHandle are not read; Design is called without them.
		/// </summary>
		public void DesignReportEx(bool Modal, bool MDIChild, long ParentWindowHandle)
		{
			FRLogger.Start("DesignReportEx");
			try
			{
				_frxReport.Design();
				FRLogger.End("DesignReportEx", true);
			}
			catch (System.Exception e)
			{
				FRLogger.Error("DesignReportEx", e);
				FRMessageBox.Information("exception DesignReportEx " + string.Format("{0} ", e.Message) +
				string.Format("{0} {1}", (e.InnerException != null ? e.InnerException.Message : ""),
				 e.StackTrace));
			}
finally
{
	SafeDisposeReport("DesignReportEx");
}
}
public void PrintReport(string strPrintDeviceName, bool PrintDirectly)
{
	FRLogger.Start("PrintReport", string.Format("Printer={0} | PrintDirectly={1}", strPrintDeviceName, PrintDirectly));
	try
	{
		// Printing goes straight to the named printer only when a non-blank name is given and
		// PrintDirectly is true. Any other combination shows the print dialog.
		if (!string.IsNullOrWhiteSpace(strPrintDeviceName) && PrintDirectly)
		{
			_frxReport.PrintSettings.Printer = strPrintDeviceName;
			_frxReport.PrintSettings.ShowDialog = false;
			FRLogger.Info("PrintReport", string.Format("Printing directly to: {0}", strPrintDeviceName));
		}
		else
		{
			_frxReport.PrintSettings.ShowDialog = true;
			FRLogger.Info("PrintReport", "Showing print dialog");
		}
		// Copies and page range are forced to one copy of all pages on every call, whatever the
		// template specifies.
		_frxReport.PrintSettings.Copies = 1;
		_frxReport.PrintSettings.PrintPages = FastReport.PrintPages.All;
		_frxReport.Print();
		FRLogger.End("PrintReport", true);
	}
	catch (System.Exception e)
	{
		FRLogger.Error("PrintReport", e, string.Format("Printer={0}", strPrintDeviceName));
		FRMessageBox.Information("exception PrintReport " + string.Format("{0} ", e.Message) +
		string.Format("{0} {1}", (e.InnerException != null ? e.InnerException.Message : ""),
		 e.StackTrace));
	}
	finally
	{
		SafeDisposeReport("PrintReport");
	}
}
/// <summary>
/// Safe disposal method that handles all cleanup operations
/// </summary>
private void SafeDisposeReport(string callerName)
{
	try
	{
		if (_frxReport == null)
			return;
		// Clear data connections first
		if (_frxReport.Dictionary?.Connections?.Count > 0)
		{
			try
			{
				_frxReport.Dictionary.Connections[0]?.DataSet?.Clear();
				_frxReport.Dictionary.Connections[0]?.Tables?.Clear();
			}
			catch (Exception clearEx)
			{
				FRLogger.Error(string.Format("{0}.ClearConnections", callerName), clearEx);
			}
		}
		// Dispose the report object
		_frxReport.Dispose();
		_frxReport = null;
		FRLogger.Info(callerName, "Report disposed successfully");
		// Force garbage collection
		GC.Collect();
		// Forces a full collection and waits for finalizers after each disposal, blocking the
		// caller until they finish.
		GC.WaitForPendingFinalizers();
	}
	catch (Exception e)
	{
		FRLogger.Error(string.Format("{0}.Dispose", callerName), e);}
}
public long ClearReport()
{
	return 1;
}
public void ClearDatasets()
{
}
public IfrxADODatabase FindDatabase(string ObjectName)
{
	return new IfrxADODatabase();
}
public _IfrxComponent CreateReportObjectEx(_IfrxComponent ParentObject, string ObjectType, string Name)
{
	return new IfrxComponent();
}
public _IfrxADOQuery FindQuery(string ObjectName)
{
	return new IfrxADOQuery();
}
/// <summary>
/// Points the report's first connection at ConnStr and declares or updates a table named
/// ADOQuery.DataSet with the query text. It then runs the query through SqlDataAdapter and
/// registers the filled table with the report under that name. Returns true on success; false when
/// ConnStr is empty or any step throws.
/// </summary>
public bool SelectDataset(bool Selected, _IfrxADOQuery ADOQuery)
{
	FRLogger.Start("SelectDataset", string.Format("DataSet={0}", ADOQuery.DataSet));
	try
	{
		count = 0;
		count1 = 0;
		if (string.IsNullOrEmpty(ConnStr))
		{
			FRLogger.Warning("SelectDataset", "ConnStr is empty, skipping data load");
			return false;
		}
		// A report without connections gets the shared connection built by PutConnectionString.
		// Later calls reuse whatever connection sits at index 0.
		if (_frxReport.Dictionary.Connections.Count == 0)
		{
			_frxReport.Dictionary.Connections.Add(IfrxADODatabase.sqlConnection);
			FRLogger.Info("SelectDataset", "Added new connection to Dictionary");
		}
		// Overwritten on every call, so the most recent ConnStr always wins over the template's
		// stored string. CommandTimeout is in seconds, and 1200 is 20 minutes.
		_frxReport.Dictionary.Connections[0].ConnectionString = ConnStr;
		// Set a higher command timeout (20 minutes)
		_frxReport.Dictionary.Connections[0].CommandTimeout = 1200;
		TableDataSource dataSource = new TableDataSource()
		{
			TableName = ADOQuery.DataSet,
			Name = ADOQuery.DataSet,
			SelectCommand = ADOQuery.Query
		};
		// An existing data source keeps its table, and only the SelectCommand of the first table
		// whose TableName matches case-insensitively is replaced. For example, a source named
		// "orders" matches a table named "Orders".
		if (_frxReport.GetDataSource(ADOQuery.DataSet) != null)
		{
			// Clear old data
			_frxReport.Dictionary.Connections[0].DataSet?.Clear();
			for (int i = 0; i < _frxReport.Dictionary.Connections[0].Tables.Count; i++)
			{
				count++;
				TableDataSource table = _frxReport.Dictionary.Connections[0].Tables[i];
				if (table != null && string.Equals(table.TableName, dataSource.Name, StringComparison.OrdinalIgnoreCase))
				{
					count1++;
					table.SelectCommand = dataSource.SelectCommand;
					FRLogger.Info("SelectDataset", string.Format("Updated SelectCommand for table: {0}", dataSource.Name));
					break;
				}
			}
		}
		else
		{
			// A new data source adds both a table definition on the connection and a same-named
			// table in the connection's DataSet.
			_frxReport.Dictionary.Connections[0].Tables.Add(dataSource);
			_frxReport.Dictionary.Connections[0].DataSet.Tables.Add(ADOQuery.DataSet);
			FRLogger.Info("SelectDataset", string.Format("Added new table: {0}", ADOQuery.DataSet));
		}
		// Fill DataSet
		using (SqlDataAdapter da = new SqlDataAdapter(dataSource.SelectCommand, ConnStr))
		{
			da.SelectCommand.CommandTimeout = 1200;
			using (DataSet dataSet = new DataSet(ADOQuery.DataSet))
			{
				da.Fill(dataSet, ADOQuery.DataSet);
				int rowCount = dataSet.Tables.Count > 0 ? dataSet.Tables[0].Rows.Count : 0;
				FRLogger.Info("SelectDataset", string.Format("Filled DataSet: {0} | Rows={1}", ADOQuery.DataSet, rowCount));
				// Tables[0] assumes the query returned at least one result set. A query with none
				// throws here, and the general catch then returns false.
				_frxReport.RegisterData(dataSet.Tables[0], ADOQuery.DataSet);
				// Enabled is set after registering, so the report's bands can read the data source
				// when the report is prepared.
				_frxReport.GetDataSource(ADOQuery.DataSet).Enabled = true;
			}
		}
		FRLogger.End("SelectDataset", true, string.Format("DataSet={0}", ADOQuery.DataSet));
		return true;
	}
	catch (SqlException e)
	{
		FRLogger.SqlError("SelectDataset", e, ADOQuery.Query);
		FRMessageBox.Information("SelectDataset SQL error: " + string.Format("{0} ", e.Message) +
			string.Format("{0}", (e.InnerException != null ? e.InnerException.Message : "")));
		return false;
	}
	catch (System.Exception e)
	{
		FRLogger.Error("SelectDataset", e, string.Format("DataSet={0}", ADOQuery.DataSet));
		FRMessageBox.Information("exception SelectDataset " + string.Format("{0} ", e.Message) +
			string.Format("{0}", (e.InnerException != null ? e.InnerException.Message : "")));
		return false;
	}
}
public void PrepareReport(bool ClearLastReport)
{
}
public void SaveReportToFile(string FileName)
{
}
public void DeleteCategory(string Name)
{
}
/// <summary>
/// EmailAddress is used as both the From address and the SMTP login, while SenderEmail holds the
/// recipient list. Returns "true" once the message is sent, or "" on any failure. The report is
/// disposed afterwards in every case.
/// </summary>
public string SendEmailMessage(_EmailRec EmailRec)
{
	FRLogger.Start("SendEmailMessage", string.Format("From={0} | To={1} | Subject={2}", EmailRec.EmailAddress, EmailRec.SenderEmail, EmailRec.Subject));
	string resultPdfpathtodelete = string.Empty;
	try
	{
		// OR-ing the flags adds TLS 1.1 and 1.2 to the process-wide setting and keeps any
		// protocols already enabled.
		System.Net.ServicePointManager.SecurityProtocol |=
				System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
		FastReport.Utils.Config.ReportSettings.ShowProgress = false;
		using (MailMessage em = new MailMessage())
		{
			em.From = new MailAddress(EmailRec.EmailAddress);
			em.Subject = EmailRec.Subject;
			em.Body = EmailRec.MessageBody;
			em.IsBodyHtml = true;
			em.SubjectEncoding = System.Text.Encoding.UTF8;
			em.BodyEncoding = System.Text.Encoding.UTF8;
			string[] recipients = EmailRec.SenderEmail.Split(
														new[] { ',', ';' },
														StringSplitOptions.RemoveEmptyEntries);
			foreach (var recipient in recipients)
			{
				em.To.Add(recipient.Trim());
			}
			// Messages with this one subject, compared case-insensitively, go out without a
			// report. Every other subject prepares the report and attaches it as a PDF.
			if (!(String.Equals(EmailRec.Subject, "Brightwell Email", StringComparison.OrdinalIgnoreCase)))
			{
				FRLogger.Info("SendEmailMessage", "Preparing report for PDF export");
				_frxReport.Prepare();
				// The PDF is written next to the loaded template, so LoadReportFromFile must have
				// run for filepath to hold a usable path.
				resultPdfpathtodelete = Path.ChangeExtension(filepath, ".pdf");
				using (PDFExport pdf = new PDFExport())
					_frxReport.Export(pdf, resultPdfpathtodelete);
				FRLogger.Info("SendEmailMessage", string.Format("PDF exported to: {0}", resultPdfpathtodelete));
				Attachment att =
								new Attachment(resultPdfpathtodelete, "application/pdf") { NameEncoding = System.Text.Encoding.UTF8 };

				em.Attachments.Add(att);
			}
			using (SmtpClient sc = new SmtpClient())
			{
				sc.Host = EmailRec.HostEmail;
				// PortEmail defaults to 0 in EmailRec, and SmtpClient rejects ports below 1. The
				// resulting exception lands in the outer catch, which returns "".
				sc.Port = EmailRec.PortEmail;
				sc.EnableSsl = EmailRec.UseSSL;
				sc.DeliveryMethod = SmtpDeliveryMethod.Network;
				sc.UseDefaultCredentials = false;
				sc.Credentials = new NetworkCredential(EmailRec.EmailAddress, EmailRec.EmailPassword);
				// The timeout is in milliseconds, so 600000 is ten minutes.
				sc.Timeout = 600000;
				FRLogger.Info("SendEmailMessage", string.Format("Connecting to SMTP: {0}:{1} | SSL={2}", EmailRec.HostEmail, EmailRec.PortEmail, EmailRec.UseSSL));
				try
				{
					sc.Send(em);
					FRLogger.End("SendEmailMessage", true, string.Format("To={0}", EmailRec.SenderEmail));
					return "true";
				}
				catch (System.Exception e)
				{
					FRLogger.Error("SendEmailMessage.SMTP", e, string.Format("Host={0} | Port={1}", EmailRec.HostEmail, EmailRec.PortEmail));
					FRMessageBox.Information("SMTP send failed: " + String.Format("{0} ", e.Message) +
						String.Format("{0}", (e.InnerException != null ? e.InnerException.Message : "")));
					return "";
				}
			}
		}
	}
	catch (System.Exception e)
	{
		FRLogger.Error("SendEmailMessage", e, string.Format("To={0}", EmailRec.SenderEmail));
		FRMessageBox.Information("Email Exception: " + String.Format("{0} ", e.Message) +
			String.Format("{0}", (e.InnerException != null ? e.InnerException.Message : "")));
		return "";
	}
	finally
	{
		// Runs after the using blocks have disposed the message and its attachment, so the file
		// handle on the temp PDF is released before the delete. A failed delete is only logged.
		try
		{
			if (!string.IsNullOrEmpty(resultPdfpathtodelete) && System.IO.File.Exists(resultPdfpathtodelete))
			{
				System.IO.File.Delete(resultPdfpathtodelete);
				FRLogger.Info("SendEmailMessage", string.Format("Deleted temp PDF: {0}", resultPdfpathtodelete));
			}
		}
		catch
		{
			FRLogger.Warning("SendEmailMessage.Finally", "Failed to delete temp PDF file");
		}
		SafeDisposeReport("SendEmailMessage");
	}
}
public string Create_PDF_from_FRX(string frx_filepath)
{
	FRLogger.Start("Create_PDF_from_FRX", string.Format("Path={0}", frx_filepath));
	try
	{
		// Blocks the calling thread until the async work completes. It runs on the thread pool, so
		// its awaits do not wait for a window's synchronization context on this blocked thread.
		// Exceptions inside the async method are caught there and come back as "0", so this catch
		// only sees faults outside it.
		string result = Task.Run(() => Create_PDF_from_FRX_Async(frx_filepath)).GetAwaiter().GetResult();
		FRLogger.End("Create_PDF_from_FRX", result == "1", string.Format("Result={0}", result));
		return result;
	}
	catch (Exception ex)
	{
		FRLogger.Error("Create_PDF_from_FRX", ex, string.Format("Path={0}", frx_filepath));
		string msg = "create pdf file Exception " + string.Format("{0} ", ex.Message) +
			string.Format("{0} {1}", (ex.InnerException != null ? ex.InnerException.Message : ""),
			ex.StackTrace);
		FastReport.Utils.FRMessageBox.Information(msg);
		return msg;
	}
}
/// <summary>
/// Prepares the report and exports it to frx_filepath as a PDF, each step on a thread-pool thread.
/// Returns "1" on success or "0" on failure, and disposes the report in either case.
/// </summary>
public async Task<string> Create_PDF_from_FRX_Async(string frx_filepath)
{
	FRLogger.Start("Create_PDF_from_FRX_Async", string.Format("Path={0}", frx_filepath));
	// Set before the try block, so the output path stays in docBufferorPath whether or not the
	// export succeeds. A later Ultramsg_WhatsAppSendDocument call sends it as a document.
	docBufferorPath = frx_filepath;
	try
	{
		FRLogger.Info("Create_PDF_from_FRX_Async", "Preparing report...");
		await Task.Run(() =>
		{
			// The false argument asks FastReport to prepare without appending to pages prepared
			// earlier.
			return _frxReport.Prepare(false);
		});
		FRLogger.Info("Create_PDF_from_FRX_Async", string.Format("Exporting to PDF: {0}", docBufferorPath));
		await Task.Run(() =>
		{
			using (FastReport.Export.Pdf.PDFExport pdfExport = new FastReport.Export.Pdf.PDFExport())
			{
				_frxReport.Export(pdfExport, docBufferorPath);
			}
		});
		FRLogger.End("Create_PDF_from_FRX_Async", true, string.Format("Output={0}", docBufferorPath));
		return "1";
	}
	catch (System.Exception e)
	{
		FRLogger.Error("Create_PDF_from_FRX_Async", e, string.Format("Path={0}", frx_filepath));
		FRMessageBox.Information("error Create_PDF_from_FRX_Async " + string.Format("{0} ", e.Message) +
		string.Format("{0} {1}", (e.InnerException != null ? e.InnerException.Message : ""),
		 e.StackTrace));
		return "0";
	}
	finally
	{
		SafeDisposeReport("Create_PDF_from_FRX_Async");
	}
}
/// <summary>
/// Sends either a plain chat message or a document, depending on docBufferorPath. It returns a text
/// describing the response, an exception message, or a size-limit message. IsSuccessfull becomes
/// true only for a successful HTTP response. The report is not touched.
/// </summary>
public string Ultramsg_WhatsAppSendDocument(string instanceId, string token, string SendToMobile, string CaptionOrBody, string filename)
{
	FRLogger.Start("WhatsApp_Send", string.Format("To={0} | File={1} | HasDoc={2}", SendToMobile, filename, !string.IsNullOrEmpty(docBufferorPath)));
	string rsp = "";
	IsSuccessfull = false;
	// The base address can be overridden through the ULTRAMSG_URL environment variable. The
	// instance id is appended directly, so an overriding value needs its trailing slash.
	string url = (Environment.GetEnvironmentVariable("ULTRAMSG_URL") ?? "https://api.ultramsg.com/") + instanceId;
	try
	{
		RestSharp.RestClient client = null;
		RestSharp.IRestRequest request = null;
		// An empty docBufferorPath, which is the state after any previous send, selects the chat
		// endpoint and sends CaptionOrBody as the message body.
		if (string.IsNullOrEmpty(docBufferorPath))
		{
			FRLogger.Info("WhatsApp_Send", "Sending as chat message (no document)");
			url = url + "/messages/chat";
			client = new RestSharp.RestClient(url);
			request = new RestSharp.RestRequest(url, RestSharp.Method.POST);
			request.AddHeader("content-type", "application/x-www-form-urlencoded");
			request.AddParameter("token", token);
			request.AddParameter("to", SendToMobile);
			request.AddParameter("body", CaptionOrBody);
		}
		else
		{
			FRLogger.Info("WhatsApp_Send", "Sending as document");
			url = url + "/messages/document";
			client = new RestSharp.RestClient(url);
			request = new RestSharp.RestRequest(url, RestSharp.Method.POST);
			request.AddHeader("content-type", "application/x-www-form-urlencoded");
			request.AddParameter("token", token);
			request.AddParameter("to", SendToMobile);
			request.AddParameter("filename", filename);
			// A value containing "https:" is sent unchanged as a link. Anything else is read as a
			// local file and replaced with its base64 content.
			if (!docBufferorPath.Contains("https:"))
			{
				try
				{
					// Check file size before loading
					var fileInfo = new FileInfo(docBufferorPath);
					// 50 MB is 52,428,800 bytes. The message uses integer division, so a
					// 73,400,320-byte file is reported as 70 MB.
					const long MAX_FILE_SIZE = 50L * 1024L * 1024L;  // 50MB limit
					if (fileInfo.Length > MAX_FILE_SIZE)
					{
						var msg = string.Format("File too large: {0} MB exceeds 50 MB limit",
												fileInfo.Length / 1024L / 1024L);
						FRLogger.Warning("WhatsApp_Send", msg);
						FRMessageBox.Information(msg);
						return msg;
					}
					FRLogger.Info("WhatsApp_Send", string.Format("Reading file as base64: {0}", docBufferorPath));
					byte[] bytes = File.ReadAllBytes(docBufferorPath);
					string base64 = Convert.ToBase64String(bytes);
					// The raw bytes are zeroed once the base64 string exists, so only the encoded
					// copy stays referenced.
					Array.Clear(bytes, 0, bytes.Length);
					bytes = null;
					docBufferorPath = base64;
					FRLogger.Info("WhatsApp_Send", "File converted to base64");
				}
				catch (System.Exception e)
				{
					FRLogger.Error("WhatsApp_Send.ReadFile", e, string.Format("Path={0}", docBufferorPath));
					FRMessageBox.Information("read file docBufferorPath " + string.Format("{0} ", e.Message) +
												string.Format("{0} {1}", (e.InnerException != null ? e.InnerException.Message : ""),
												 e.StackTrace));
				}
			}
			request.AddParameter("document", docBufferorPath);
			request.AddParameter("caption", CaptionOrBody);
			// RestSharp timeouts are in milliseconds, so this is 1,000,000 ms, about 16.7 minutes.
			request.Timeout = 1000000;
		}
		FRLogger.Info("WhatsApp_Send", "Executing HTTP request...");
		RestSharp.IRestResponse response = client.Execute(request, RestSharp.Method.POST);
		if (response != null)
		{
			if (response.IsSuccessful)
			{
				IsSuccessfull = true;
				rsp = "whatsapp success response code :" + response.StatusCode + response.Content;
				FRLogger.End("WhatsApp_Send", true, string.Format("To={0} | Status={1}", SendToMobile, response.StatusCode));
			}
			else
			{
				rsp = "whatsapp failed response code :" + response.StatusCode + response.Content;
				FRLogger.Warning("WhatsApp_Send", string.Format("Request failed | To={0} | Status={1} | Body={2}", SendToMobile, response.StatusCode, response.Content));
			}
		}
		else
		{
			rsp = "error response is null";
			FRLogger.Warning("WhatsApp_Send", "Response is null");
		}
		return rsp;
	}
	catch (System.Exception e)
	{
		FRLogger.Error("WhatsApp_Send", e, string.Format("To={0} | Response={1}", SendToMobile, rsp));
		string result = "exception Ultramsg_WhatsAppSendDocument " + string.Format("{0} ", e.Message) +
		string.Format("{0} {1}", (e.InnerException != null ? e.InnerException.Message : ""),
		 e.StackTrace) + rsp;
		FRMessageBox.Information(result);
		return result;
	}
	finally
	{
		// Cleared on every exit, including the size-limit return. The next send is a chat message
		// unless a new PDF is created first.
		docBufferorPath = "";
	}
}
}
/// <summary>
/// Holds the defaults for email settings: empty strings, port 0 and SSL on. The port must be set
/// before SendEmailMessage can connect.
/// </summary>
public class EmailRec : _EmailRec
{
	public EmailRec()
	{
		EmailAddress = "";
		EmailPassword = "";
		HostEmail = "";
		PortEmail = 0;
		UseSSL = true;
		SenderEmail = "";
		MessageTemplate = "";
		Subject = "";
		MessageBody = "";
		CredentialPassword = "";
	}
	public string EmailAddress { get; set; }
	public string EmailPassword { get; set; }
	public string HostEmail { get; set; }
	public int PortEmail { get; set; }
	public bool UseSSL { get; set; }
	public string SenderEmail { get; set; }
	public string MessageTemplate { get; set; }
	public string Subject { get; set; }
	public string MessageBody { get; set; }
	public string CredentialPassword { get; set; }
}
public class IfrxComponent : _IfrxComponent
{
	public long Left { get; set; }
	public long Top { get; set; }
	public long Height { get; set; }
	public long Width { get; set; }
	public _IfrxComponent FindObject(string name)
	{
		return new IfrxComponent();
	}
}
/// <summary>
/// Bridges the host's database calls to the static FReport.ConnStr and a shared connection object.
/// </summary>
public class IfrxADODatabase : _IfrxADODatabase
{
	/// <summary>
	/// Shared by all instances and replaced by each non-empty PutConnectionString call.
	/// SelectDataset adds it to a report that has no connections.
	/// </summary>
	public static MsSqlDataConnection sqlConnection;
	public void PutConnected(bool Value)
	{
	}
	public void PutConnectionString(string sConnStr)
	{
		FRLogger.Start("PutConnectionString");
		try
		{
			// Stored even when empty, which clears FReport.ConnStr and makes SelectDataset skip
			// loading. The previously built sqlConnection is kept in that case.
			FReport.ConnStr = sConnStr;
			if (!string.IsNullOrEmpty(sConnStr))
			{
				sqlConnection = new MsSqlDataConnection()
				{
					ConnectionString = sConnStr,
					Name = "ADODatabase"
				};
				FRLogger.End("PutConnectionString", true, "Connection string set");
			}
			else
			{
				FRLogger.Warning("PutConnectionString", "Empty connection string received");
			}
		}
		catch (System.Exception z)
		{
			FRMessageBox.Information("PutConnectionString :" + z.ToString());
			FRLogger.Error("PutConnectionString", z);
		}
	}
	public void PutLoginPrompt(bool Value)
	{
	}
	public bool GetConnected()
	{
		return true;
	}
}
/// <summary>
/// Carries the SQL text and the data set name that SelectDataset uses both to name the report table
/// and to register the filled data.
/// </summary>
public class IfrxADOQuery : _IfrxADOQuery
{
	public string Query { get; set; }
	public string DataSet { get; set; }
	public IfrxADODatabase Database { get; set; }
	/// <summary>
	/// The name given here becomes the DataSet value, which SelectDataset uses as both the table
	/// name and the data source name.
	/// </summary>
	public void PutName(string Value)
	{
		DataSet = Value;		}
public void PutDatabase(_IfrxADODatabase Value)
{
}
}
public class IfrxDataSet : _IfrxDataSet
{
}
public class IfrxPrintOptions : _IfrxPrintOptions
{
	private string _printer;
	public string Printer { get; set; }
	public int Copies { get; set; }
	public _frxPrintPages PrintPages { get; set; }
	public bool ShowDialog { get; set; }
}
public class frxPrintPages : _frxPrintPages
{
}
public class IfrxADOTable : _IfrxADOTable
{
	public IfrxADODatabase Database { get; set; }
}
public class IfrxPictureView : _IfrxPictureView
{
	public string FileLink { get; set; }
}
public class IfrxReportPage : _IfrxReportPage
{
}
public class IfrxMemoView : _IfrxMemoView
{
	public string Memo { get; set; }
}
}
