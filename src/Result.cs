using System;

namespace RalriNia.GatewayAgent.GatewayAgentLIB {
    /// <summary>A class that bundles the success state, result code, error message,  result data, and result object of an operation.</summary>
    public class Result {
        /// <summary>
        /// Null unless one of the exception constructors or the setter stores an exception.
        /// </summary>
        private Exception m_Exception;
        private OperationResult m_Result;
        /// <summary>
        /// Defaults to 0; only the two int constructors and the setter assign it, so other
        /// constructors leave 0 no matter what the outcome is.
        /// </summary>
        private int m_ResultCode;
        private string m_ResultData;
        private string m_ResultMessage;
        private object m_ResultObject;
        private int m_SocketError;
        /// <summary>A specialized UserData object that is typically a description of the outcome of the operation.</summary>
        public object ResultObject {
            get {
                return m_ResultObject;
            }
            set {
                m_ResultObject = value;
            }
        }
        /// <summary>Indicator of success status for the operation.</summary>
        public OperationResult ResultOfOperation {
            get {
                return m_Result;
            }
            set {
                m_Result = value;
            }
        }
        /// <summary>The human-readable error message reported for the operation.</summary>
        public string ResultMessage {
            get {
                return m_ResultMessage;
            }
            set {
                m_ResultMessage = value;
            }
        }
        /// <summary>A specialized string object that is typically a single value like a service key.</summary>
        public string ResultData {
            get {
                return m_ResultData;
            }
            set {
                m_ResultData = value;
            }
        }
        /// <summary>The numeric representation of a socket error code.</summary>
        public int SocketError {
            get {
                return m_SocketError;
            }
            set {
                m_SocketError = value;
            }
        }
        /// <summary>Returns the result code and the result message in a single string.</summary>
        public string ReturnCodeWithMessage {
            get {
                // Current culture formats the number, so the text can vary by machine locale; for
                // example code 5 and message "x" give "(5)x", and a null message gives "(5)".
                return string.Format(System.Globalization.CultureInfo.CurrentCulture, "({0}){1}", m_ResultCode, m_ResultMessage);
            }
        }

        #region Constructors

        /// <summary>Workaround: this function is necessary in order to deserialize using the XmlSerializer class.</summary>
        public Result() { }
        /// <param name="exception">
        ///     Additional info if an exception occured <br /> This constructor sets ResultOfOperation to OperationResult.Failed and ResultMessage to the message of the exception. <br />
        /// </param>
        public Result(Exception exception) {
            m_Result = OperationResult.Failed;
            // A fresh empty object stands in for no result object, so ResultObject is never null
            // after this constructor.
            m_ResultObject = new object();
            m_ResultData = string.Empty;
            m_Exception = exception;
            // A null exception leaves the message null while the outcome stays Failed.
            if (exception != null) {
                m_ResultMessage = exception.Message;
            }
        }

        /// <param name="resultOfOperation">Indicator of success status for the operation.</param>
        public Result(OperationResult resultOfOperation) {
            // Only the outcome is set; message, data and object stay null and the code stays 0.
            m_Result = resultOfOperation;
        }
        /// <param name="resultCode">The numeric result code; zero means success.</param>
        public Result(int resultCode, Exception exception) {
            m_ResultCode = resultCode;
            // The outcome follows the code alone, whatever the exception is; for example code 0
            // with a non-null exception still counts as Succeeded.
            if (m_ResultCode != 0) {
                m_Result = OperationResult.Failed;
            }
            else {
                m_Result = OperationResult.Succeeded;
            }

            m_ResultObject = new object();
            m_ResultData = string.Empty;
            m_Exception = exception;
            if (exception != null) {
                m_ResultMessage = exception.Message;
            }
        }
        /// <summary>Creates an instance of the Result class initialising its value to resultCode and resultMessage</summary>
        public Result(int resultCode, string resultMessage) {
            m_ResultCode = resultCode;
            // Any non-zero code, negative ones included, marks the result Failed; Warning and None
            // are never set here.
            if (m_ResultCode == 0) {
                m_Result = OperationResult.Succeeded;
            }
            else {
                m_Result = OperationResult.Failed;
            }

            m_ResultMessage = resultMessage;
            m_ResultObject = new object();
            m_ResultData = string.Empty;
        }
        /// <param name="resultObject">A specialized object that is typically a description of the outcome of the operation.</param>
        public Result(OperationResult resultOfOperation, object resultObject) {
            // Message and data stay null here, unlike the string-message overloads that put
            // string.Empty in data.
            m_Result = resultOfOperation;
            m_ResultObject = resultObject;
        }

        /// <param name="resultOfOperation">Indicator of success status for the operation.</param>
        /// <param name="resultMessage">The human-readable error message reported for the operation.</param>
        public Result(OperationResult resultOfOperation, string resultMessage) {
            m_Result = resultOfOperation;
            m_ResultMessage = resultMessage;
            m_ResultObject = new object();
            m_ResultData = string.Empty;
        }

        /// <param name="resultOfOperation">Indicator of success status for the operation.</param>
        /// <param name="resultMessage">The human-readable error message reported for the operation.</param>
        /// <param name="resultObject">A specialized object that is typically a description of the outcome of the operation.</param>
        public Result(OperationResult resultOfOperation, string resultMessage, object resultObject) {
            m_Result = resultOfOperation;
            m_ResultMessage = resultMessage;
            m_ResultObject = resultObject;
        }
        /// <summary>Creates an instance of the Result class initialising its value to resultOfOperation, resultMessage and resultObject</summary>
        /// <param name="resultOfOperation">Indicator of success status for the operation.</param>
        /// <param name="resultMessage">The human-readable error message reported for the operation.</param>
        /// <param name="resultData">A specialized string object that is typically a single value like a service key.</param>
        /// <param name="resultObject">A specialized object that is typically a description of the outcome of the operation.</param>
        public Result(OperationResult resultOfOperation, string resultMessage, string resultData, object resultObject) {
            m_Result = resultOfOperation;
            m_ResultMessage = resultMessage;
            m_ResultObject = resultObject;
            m_ResultData = resultData;
        }
        #endregion
        /// <summary>Indicates if the operation was successfull.</summary>
        /// <returns>Boolean</returns>
        public bool OperationSucceeded {
            get {
                // Warning and None are both treated as not succeeded, so OperationFailed is true
                // for them as well as for Failed.
                return m_Result == OperationResult.Succeeded;
            }
        }
        /// <summary>Indicates if the operation failed.</summary>
        /// <returns>Boolean</returns>
        public bool OperationFailed {
            get {
                return !OperationSucceeded;
            }
        }
        /// <summary>The numeric representation of an error code.</summary>
         public int ResultCode {
            get {
                return m_ResultCode;
            }
            set {
                m_ResultCode = value;
            }
        }

        /// <summary>An instance of an exception. </summary>
        public Exception Exception {
            get {
                return m_Exception;
            }
            set {
                m_Exception = value;
            }
        }
        /// <summary>Returns a string containing the Result, ResultMessage, ResultObject and ResultData values.</summary>
        public virtual new string ToString() {
            // Invariant culture keeps the layout stable; the enum is written by name, and a null
            // result object shows as empty text.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "Result: {0}\nResultMessage: {1}\nResultObject: {2}\nResultData: {3}", m_Result, m_ResultMessage, m_ResultObject, m_ResultData);
        }
        /// <summary>Values that Indicates if the operation was successfull or if any warnings occurred. </summary>
        public enum OperationResult {
        /// <summary>The function completed successfully.</summary>
        Succeeded,
        /// <summary>The operation completed with warnings.</summary>
        Warning,
        /// <summary>The operation failed.</summary>
        Failed,
        /// <summary>No result.</summary>
        None
        }
    }
}
