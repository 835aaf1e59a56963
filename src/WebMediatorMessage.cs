/*
 * Parses a message of the form path?key=value&key=value. The path is the text before the first
 * '?'. Each pair splits at its first '=', so "x=1=2" gives x = "1=2". Values are URL-unescaped and
 * a key without '=' gets an empty string.
 */
using System;
using System.Collections;

public class WebMediatorMessage{
	public string path;
	public Hashtable args;

	public WebMediatorMessage(string rawMessage){
		string[] splitMessage = rawMessage.Split(new char[] {'?'});
		path = splitMessage[0];
		args = new Hashtable();

		if(splitMessage.Length > 1){
			foreach(string bigArg in splitMessage[1].Split(new char[] {'&'})){
				string[] arg = bigArg.Split(new char[] {'='}, 2);
				// A repeated key keeps its last value because the indexer overwrites.
				args[arg[0]] = arg.Length > 1 ? UnityEngine.WWW.UnEscapeURL(arg[1]) : string.Empty;
			}
		}
	}
}
