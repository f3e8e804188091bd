/*
 * Static logging entry point: Init() passes a fixed title to Init(String), which only reads the
 * inited flag; debug and Close have empty bodies.
 */
using System;
using Microsoft.Xna.Framework;

namespace XNACommon
{
	public class XNALog
	{
		private static Boolean inited = false;
		     
		public static void Init()
		{
			XNALog.Init ("IxmeNia");
		}

		public static void Init( String title )
		{
			Boolean initialized = XNALog.inited;
		}

		public static void debug()
		{
		}

		public static void debug( String output )
		{
		}

		public static void Close()
		{
		}
	}
}
