/*
 * In debug builds only, routes all Unity log output through this component. It passes each message
 * to the previous handler and also appends it, with its log type and context, to a file flushed
 * after every line.
 */
using System;
using System.IO;
using UnityEngine;

[RequireComponent(typeof(Logger))]
public class Logger : MonoBehaviour, ILogHandler
{
	private static Logger Singleton = null;
	
	public string LogFile = "log.txt";
	
	private ILogHandler defaultLogHandler;
	
	private StreamWriter OutputStream;

	public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args){
		defaultLogHandler.LogFormat(logType, context, format, args);

		// Without an open file, as after OnDestroy, messages still reach the default handler.
		if(OutputStream == null) return;
		
		string TextLine = "logType = " + logType.ToString();
		TextLine = TextLine + "\n " + string.Format(format, args);

		if(context != null){
			TextLine = TextLine + "\n context = " + context.ToString();
		}
		
		OutputStream.WriteLine(TextLine);
		OutputStream.Flush();
	}

	public void LogException(Exception exception, UnityEngine.Object context){
		defaultLogHandler.LogException(exception, context);

		if(OutputStream == null) return;
		
		string TextLine = "exception = " + exception.ToString();	

		
		if(context != null){
			TextLine = TextLine + "\n context = " + context.ToString();
		}
		
		OutputStream.WriteLine(TextLine);
		OutputStream.Flush();
	}
	
	void Awake()
	{
		if (!Debug.isDebugBuild) return;
		
		// A second instance reports an error and never installs itself or opens the file.
		if(Singleton != null)
		{
			Debug.LogError("Multiple Dbg Singletons exist!");
			return;
		}
		
		Singleton = this;
		
		defaultLogHandler = Debug.logger.logHandler;
		Debug.logger.logHandler = this;
		
		// On mobile the file goes under persistentDataPath; elsewhere the relative name is used as
		// given.
		if(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
			LogFile = Application.persistentDataPath + "/" + LogFile;
		}
		// Opened in append mode, so logs from earlier runs are kept and a banner marks each new
		// start.
		OutputStream = new StreamWriter(LogFile, true);

		OutputStream.WriteLine("/////////////////////////////////////////////////////////////////////");
		OutputStream.WriteLine("///////////////////////////  NEW START //////////////////////////////");
		OutputStream.WriteLine("/////////////////////////////////////////////////////////////////////");
		
	}	
	
	void OnDestroy()
	{
		if (OutputStream != null)
		{
			OutputStream.Close();
			OutputStream = null;
		}
	}
}
