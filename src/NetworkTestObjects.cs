/*
 * Holds inspector-assignable UI references and a log buffer that all instances share through a
 * static string. Init clears the buffer, HandleLog appends each message, and ConsoleText returns
 * the current text; Dispose does nothing.
 */
using System;
using BestHTTP;
using Newtonsoft.Json;
using UnityEngine.UI;
using UnityEngine.Events;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using Stopwatch = System.Diagnostics.Stopwatch;
using UnityEngine;








using Object = UnityEngine.Object;






[System.Serializable]
public class NetworkTestObjects {
    
    
    
    
    #region [VARS]
    
    public InputField uiInput;
    public Text console;
    public bool httpsInOn;
    
    /// <summary>
    /// Static, so every instance reads and resets the same text.
    /// </summary>
    static string consoleText;
    
    #endregion
    
    #region [PROPERTIES]
    
    public string ConsoleText {
        
        get { return consoleText; }
    }
    
    #endregion
    
    #region [METHODS]
    
    #region «Initialization»
    
    public void Init(){
        
        consoleText = string.Empty;
    }
    
    #endregion
    
    #region «Callback Handlers»
    
    /// <summary>
    /// Matches Unity's log callback shape of message, stack trace and LogType. Only the message is
    /// kept, appended with no separator or newline between messages.
    /// </summary>
    void HandleLog(string logString,string stackTrace, LogType type) {
        consoleText += logString;
    }
    
    #endregion
    
    #region «Destruction»
    
    public void Dispose() { }
    
    #endregion
    
    #endregion
    
    
}
