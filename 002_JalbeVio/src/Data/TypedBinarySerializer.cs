using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;
using JalbeVio.Context;
using System.Net;				// to use IPAddress.HostToNetworkOrder() / NetworkToHostOrder()
using UnityEngine;				// for Vector2 / Vector3
using EType = JalbeVio.Context.Const.EType;


namespace JalbeVio.Data
{
	/// <summary>
	/// Typed binary serializer.
	/// </summary>	
	public static class TypedBinarySerializer
	{
		// ----------------------------------------------------------------------------
		// Public - ToBinary
		// ----------------------------------------------------------------------------
		#region TypedBinarySerializer.ToBinary - Public
		/// <summary>
		/// Converts the object to a binary.
		/// </summary>
		/// <returns>
		/// The binary.
		/// </returns>
		/// <param name='obj'>
		/// Object.
		/// </param>
		/// <param name='typed'>
		/// Typed.
		/// </param>
		public static List<byte> ToBinary( this object obj, bool typed )
		{
			List<byte> binList = null;
			if( obj is byte )
				binList = ((byte)obj).ToBinary(typed);
			else if( obj is short )
				binList = ((short)obj).ToBinary(typed);
			else if( obj is uint )
				binList = ((uint)obj).ToBinary(typed);
			else if( obj is int )
				binList = ((int)obj).ToBinary(typed);
			else if( obj is float )
				binList = ((float)obj).ToBinary(typed);
			else if( obj is double )
				binList = ((double)obj).ToBinary(typed);
			else if( obj is string )
				binList = ((string)obj).ToBinary(typed);
			else if( obj is StringUtf16 )
				binList = ((StringUtf16)obj).ToBinary(typed);
			else if( obj is Vector2 )
				binList = ((Vector2)obj).ToBinary(typed);
			else if( obj is Vector3 )
				binList = ((Vector3)obj).ToBinary(typed);
			else if( obj is byte[] )
				binList = ((byte[])obj).ToBinary(typed);
			else if( obj is int[] )
				binList = ((int[])obj).ToBinary(typed);
			else if( obj is float[] )
				binList = ((float[])obj).ToBinary(typed);
			else if( obj is Hashtable )
				binList = ((Hashtable)obj).ToBinary(typed);
			else if( obj is ArrayList )
				binList = ((ArrayList)obj).ToBinary(typed);
			else if( obj is ICollection )
				binList = ((ICollection)obj).ToBinary(typed);
			else
			{
				// ---
				XKLog.Log( "Error", "object.ToBinary() - Unknown type: "+obj+" - "+((obj!=null)?obj.GetType().ToString():"<null>"), false );
				binList = new List<byte>();
				binList.Add( (byte)EType.NULL );
			}
			// ---
			return( binList );
		}
		/// <summary>
		/// Converts the byte to a binary.
		/// </summary>
		/// <returns>
		/// The binary.
		/// </returns>
		/// <param name='obj'>
		/// Object.
		/// </param>
		/// <param name='typed'>
		/// Typed.
		/// </param>
		public static List<byte> ToBinary( this byte obj, bool typed )
		{
			List<byte> binList = new List<byte>();
			// ---
			if( typed )
			{
				binList.Add( (byte)EType.Byte );
			}
			// ---
			binList.Add( obj );
			// ---
			return( binList );
		}
		/// <summary>
		/// Converts the short to a binary.
		/// </summary>
		/// <returns>
		/// The binary.
		/// </returns>
		/// <param name='obj'>
		/// Object.
		/// </param>
		/// <param name='typed'>
		/// Typed.
		/// </param>
		public static List<byte> ToBinary( this short obj, bool typed )
		{
			List<byte> binList = new List<byte>();
			// ---
			if( typed )
			{
				binList.Add( (byte)EType.Short );
			}
			// ---
			byte[] tab = BitConverter.GetBytes( IPAddress.HostToNetworkOrder(obj) );
			binList.AddRange( tab );
			// ---
			return( binList );
		}
		/// <summary>
		/// Converts the int to a binary.
		/// </summary>
		/// <returns>
		/// The binary.
		/// </returns>
		/// <param name='obj'>
		/// Object.
		/// </param>
		/// <param name='typed'>
		/// Typed.
		/// </param>
		public static List<byte> ToBinary( this int obj, bool typed )
		{
			List<byte> binList = new List<byte>();
			// ---
			if( typed )
			{
				binList.Add( (byte)EType.Int );
				// ---
				byte[] tab = BitConverter.GetBytes( IPAddress.HostToNetworkOrder(obj) );
				binList.AddRange( tab );
			}
			else
			{
				byte[] tab = BinarySerializer.SerializeB( obj ).ToArray();
				binList.AddRange( tab );
			}
			// ---
			return( binList );
		}
		/// <summary>
		/// Converts the uint to a binary.
		/// </summary>
		/// <returns>
		/// The binary.
		/// </returns>
		/// <param name='obj'>
		/// Object.
		/// </param>
		/// <param name='typed'>
		/// Typed.
		/// </param>
		public static List<byte> ToBinary( this uint obj, bool typed )
		{
			List<byte> binList = new List<byte>();
			// ---
			if( typed )
			{
				binList.Add( (byte)EType.UInt );
				// ---
				byte[] tab = BitConverter.GetBytes( IPAddress.HostToNetworkOrder(unchecked((int)obj)) );
				binList.AddRange( tab );
			}
			else
			{
				byte[] tab = BinarySerializer.SerializeB( obj ).ToArray();
				binList.AddRange( tab );
			}
			// ---
			return( binList );
		}
		/// <summary>
		/// Converts the float to a binary.
		/// </summary>
		/// <returns>
		/// The binary.
		/// </returns>
		/// <param name='obj'>
		/// Object.
		/// </param>
		/// <param name='typed'>
		/// Typed.
		/// </param>
		public static List<byte> ToBinary( this float obj, bool typed )
		{
			List<byte> binList = new List<byte>();
			// ---
			if( typed )
			{
				binList.Add( (byte)EType.Float );
			}
			// ---
			byte[] tab = BitConverter.GetBytes( obj );
			binList.AddRange( tab );
			// ---
			return( binList );
		}
		/// <summary>
		/// Converts the double to a binary.
		/// </summary>
		/// <returns>
		/// The binary.
		/// </returns>
		/// <param name='obj'>
		/// Object.
		/// </param>
		/// <param name='typed'>
		/// Typed.
		/// </param>
		public static List<byte> ToBinary( this double obj, bool typed )
		{
			List<byte> binList = new List<byte>();
			// ---
			if( typed )
			{
				binList.Add( (byte)EType.Double );
			}
			// ---
			byte[] tab = BitConverter.GetBytes( obj );
			binList.AddRange( tab );
			// ---
			return( binList );
		}
		/// <summary>
		/// Converts the string to a binary.
		/// </summary>
		/// <returns>
		/// The binary.
		/// </returns>
		/// <param name='obj'>
		/// Object.
		/// </param>
		/// <param name='typed'>
		/// Typed.
		/// </param>
		public static List<byte> ToBinary( this string obj, bool typed )
		{
			List<byte> binList = new List<byte>();
			// ---
			if( typed )
			{
				binList.Add( (byte)EType.String );
			}
			// ---
			byte[] tab = null;
			if( string.IsNullOrEmpty(obj) == false )
			{
				// UTF-8: 1 byte = 1 char for ASCII text
				tab = Encoding.UTF8.GetBytes( obj );
			}
			// ---
			binList.AddRange( ToBinary( (tab!=null)?tab.Length:0, typed ) );
			// ---
			if( tab != null )
			{
				binList.AddRange( tab );
			}
			// ---
			return( binList );
		}
		/// <summary>
		/// Converts the StringUtf16 to a binary.
		/// </summary>
		/// <returns>
		/// The binary.
		/// </returns>
		/// <param name='obj'>
		/// Object.
		/// </param>
		/// <param name='typed'>
		/// Typed.
		/// </param>
		public static List<byte> ToBinary( this StringUtf16 obj, bool typed )
		{
			List<byte> binList = new List<byte>();
			// ---
			if( typed )
			{
				binList.Add( (byte)EType.StringUtf16 );
			}
			// ---
			byte[] tab = null;
			if( obj != null && string.IsNullOrEmpty(obj.Value) == false )
			{
				// Unicode: 1 char = 2 bytes
				tab = Encoding.Unicode.GetBytes( obj.Value );
			}
			// ---
			binList.AddRange( ToBinary( (tab!=null)?tab.Length:0, typed ) );
			// ---
			if( tab != null )
			{
				binList.AddRange( tab );
			}
			// ---
			return( binList );
		}
		/// <summary>
		/// Converts the vector2 to a binary.
		/// </summary>
		/// <returns>
		/// The binary.
		/// </returns>
		/// <param name='obj'>
		/// Object.
		/// </param>
		/// <param name='typed'>
		/// Typed.
		/// </param>
		public static List<byte> ToBinary( this Vector2 obj, bool typed )
		{
			List<byte> binList = new List<byte>();
			// ---
			if( typed )
			{
				binList.Add( (byte)EType.Vector2 );
			}
			// ---
			binList.AddRange( obj.x.ToBinary( false ) );
			binList.AddRange( obj.y.ToBinary( false ) );
			// ---
			return( binList );
		}
		/// <summary>
		/// Converts the vector3 to a binary.
		/// </summary>
		/// <returns>
		/// The binary.
		/// </returns>
		/// <param name='obj'>
		/// Object.
		/// </param>
		/// <param name='typed'>
		/// Typed.
		/// </param>
		public static List<byte> ToBinary( this Vector3 obj, bool typed )
		{
			List<byte> binList = new List<byte>();
			// ---
			if( typed )
			{
				binList.Add( (byte)EType.Vector3 );
			}
			// ---
			binList.AddRange( obj.x.ToBinary( false ) );
			binList.AddRange( obj.y.ToBinary( false ) );
			binList.AddRange( obj.z.ToBinary( false ) );
			// ---
			return( binList );
		}
		/// <summary>
		/// Converts the byte[] to a binary.
		/// </summary>
		/// <returns>
		/// The binary.
		/// </returns>
		/// <param name='obj'>
		/// Object.
		/// </param>
		/// <param name='typed'>
		/// Typed.
		/// </param>
		public static List<byte> ToBinary( this byte[] obj, bool typed )
		{
			List<byte> binList = new List<byte>();
			// ---
			if( typed )
			{
				binList.Add( (byte)EType.ByteArray );
			}
			// ---
			binList.AddRange( ToBinary(obj.Length,false) );
			// ---
			binList.AddRange( obj );
			// ---
			return( binList );
		}
		/// <summary>
		/// Converts the int[] to a binary.
		/// </summary>
		/// <returns>
		/// The binary.
		/// </returns>
		/// <param name='obj'>
		/// Object.
		/// </param>
		/// <param name='typed'>
		/// Typed.
		/// </param>
		public static List<byte> ToBinary( this int[] obj, bool typed )
		{
			List<byte> binList = new List<byte>();
			// ---
			if( typed )
			{
				binList.Add( (byte)EType.IntArray );
			}
			// ---
			binList.AddRange( ToBinary(obj.Length,false) );
			// ---
			int i;
			for( i=0; i<obj.Length; i++ )
			{
				byte[] tab = BinarySerializer.SerializeB( obj[i] ).ToArray();
				binList.AddRange( tab );
			}
			// ---
			return( binList );
		}
		/// <summary>
		/// Converts the float[] to a binary.
		/// </summary>
		/// <returns>
		/// The binary.
		/// </returns>
		/// <param name='obj'>
		/// Object.
		/// </param>
		/// <param name='typed'>
		/// Typed.
		/// </param>
		public static List<byte> ToBinary( this float[] obj, bool typed )
		{
			List<byte> binList = new List<byte>();
			// ---
			if( typed )
			{
				binList.Add( (byte)EType.FloatArray );
			}
			// ---
			binList.AddRange( ToBinary(obj.Length,false) );
			// ---
			int i;
			for( i=0; i<obj.Length; i++ )
			{
				binList.AddRange( obj[i].ToBinary(false) );
			}
			// ---
			return( binList );
		}
		/// <summary>
		/// Converts the hashtable to a binary.
		/// </summary>
		/// <returns>
		/// The binary.
		/// </returns>
		/// <param name='obj'>
		/// Object.
		/// </param>
		public static List<byte> ToBinary( this Hashtable obj )
		{
			return( obj.ToBinary(true) );
		}
		/// <summary>
		/// Converts the hashtable to a binary.
		/// </summary>
		/// <returns>
		/// The binary.
		/// </returns>
		/// <param name='obj'>
		/// Object.
		/// </param>
		/// <param name='typed'>
		/// Typed.
		/// </param>
		public static List<byte> ToBinary( this Hashtable obj, bool typed )
		{
			List<byte> binList = new List<byte>();
			// ---
			if( typed )
			{
				binList.Add( (byte)EType.Hashtable );
			}
			// ---
			int count = 0;
			if( obj != null )
			{
				count = obj.Count;
				foreach( object key in obj.Keys )
				{
					if( obj[key] == null )
					{
						count--;
					}
				}
			}
			// ---
			binList.AddRange( ToBinary(count,typed) );
			// ---
			if( obj != null )
			{
				foreach( object key in obj.Keys )
				{
					if( obj[key] != null )
					{
						// header
						binList.Add( (byte)EType.Key );
						// key
						binList.AddRange( key.ToBinary(true) );
						// header
						binList.Add( (byte)EType.Value );
						// value
						binList.AddRange( obj[key].ToBinary(true) );
					}
				}
			}
			// ---
			return( binList );
		}
		/// <summary>
		/// Converts the ArrayList to a binary.
		/// </summary>
		/// <returns>
		/// The binary.
		/// </returns>
		/// <param name='obj'>
		/// Object.
		/// </param>
		public static List<byte> ToBinary( this ArrayList obj )
		{
			return( obj.ToBinary(true) );
		}
		/// <summary>
		/// Converts the ArrayList to a binary.
		/// </summary>
		/// <returns>
		/// The binary.
		/// </returns>
		/// <param name='obj'>
		/// Object.
		/// </param>
		/// <param name='typed'>
		/// Typed.
		/// </param>
		public static List<byte> ToBinary( this ArrayList obj, bool typed )
		{
			List<byte> binList = new List<byte>();
			// ---
			if( typed )
			{
				binList.Add( (byte)EType.ArrayList );
			}
			// ---
			binList.AddRange( ToBinary((obj!=null)?obj.Count:0,typed) );
			// ---
			if( obj != null )
			{
				foreach( object item in obj )
				{
					binList.AddRange( item.ToBinary(true) );
				}
			}
			// ---
			return( binList );
		}
		/// <summary>
		/// Converts the collection/enumerable to a binary.
		/// </summary>
		/// <returns>
		/// The binary.
		/// </returns>
		/// <param name='obj'>
		/// Object.
		/// </param>
		/// <param name='typed'>
		/// Typed.
		/// </param>
		public static List<byte> ToBinary( this ICollection obj, bool typed )
		{
			List<byte> binList = new List<byte>();
			// ---
			if( typed )
			{
				binList.Add( (byte)EType.ArrayList );
			}
			// ---
			binList.AddRange( ToBinary((obj!=null)?obj.Count:0,typed) );
			// ---
			if( obj != null )
			{
				foreach( object item in obj )
				{
					binList.AddRange( item.ToBinary(true) );
				}
			}
			// ---
			return( binList );
		}
		#endregion
		
		// ----------------------------------------------------------------------------
		// Public - ParseBinary
		// ----------------------------------------------------------------------------
		#region TypedBinarySerializer.ParseBinary - Public
		/// <summary>
		/// Parses the binary.
		/// </summary>
		/// <returns>
		/// The binary.
		/// </returns>
		/// <param name='data'>
		/// Data.
		/// </param>
		public static Hashtable ParseBinary( byte[] data )
		{
			int index = 0;
			bool error = false;
			// ---
			object result = ( data.Length == 0 ) ? ParseBinaryHashtable( data, ref index, out error ) : ParseBinary( data, ref index, out error );
			if( error )
			{
				XKLog.Log( "Error", "Binary file error: data could not be parsed" );
				return( null );
			}
			if( result is Hashtable )
			{
				return( (Hashtable) result );
			}
			// ---
			XKLog.Log( "Error", "Binary file error: base type is not Hashtable but "+((result!=null)?result.GetType().Name:"<null>") );
			return( null );
		}
		/// <summary>
		/// Parses the binary.
		/// </summary>
		/// <returns>
		/// The binary.
		/// </returns>
		/// <param name='data'>
		/// Data.
		/// </param>
		/// <param name='index'>
		/// Index.
		/// </param>
		/// <param name='error'>
		/// Error.
		/// </param>
		public static object ParseBinary( byte[] data, ref int index, out bool error )
		{
			return( ParseBinary( data, true, ref index, out error ) );
		}
		/// <summary>
		/// Parses the binary.
		/// </summary>
		/// <returns>
		/// The binary.
		/// </returns>
		/// <param name='data'>
		/// Data.
		/// </param>
		/// <param name='typed'>
		/// Typed.
		/// </param>
		/// <param name='index'>
		/// Index.
		/// </param>
		/// <param name='error'>
		/// Error.
		/// </param>
		public static object ParseBinary( byte[] data, bool typed, ref int index, out bool error )
		{
			error = false;
			// ---
			EType type = (EType)data[index];
			object result = null;
			switch( type )
			{
			case EType.Byte:
				result = ParseBinaryByte( data, typed, ref index, out error );
				break;
			case EType.Short:
				result = ParseBinaryShort( data, typed, ref index, out error );
				break;
			case EType.UInt:
				result = ParseBinaryUInt( data, typed, ref index, out error );
				break;
			case EType.Int:
				result = ParseBinaryInt( data, typed, ref index, out error );
				break;
			case EType.Float:
				result = ParseBinaryFloat( data, typed, ref index, out error );
				break;
			case EType.Double:
				result = ParseBinaryDouble( data, typed, ref index, out error );
				break;
			case EType.String:
				result = ParseBinaryString( data, typed, ref index, out error );
				break;
			case EType.StringUtf16:
				result = ParseBinaryStringUtf16( data, typed, ref index, out error );
				break;
			case EType.Vector2:
				result = ParseBinaryVector2( data, typed, ref index, out error );
				break;
			case EType.Vector3:
				result = ParseBinaryVector3( data, typed, ref index, out error );
				break;
			case EType.ByteArray:
				result = ParseBinaryByteArray( data, typed, ref index, out error );
				break;
			case EType.IntArray:
				result = ParseBinaryIntArray( data, typed, ref index, out error );
				break;
			case EType.FloatArray:
				result = ParseBinaryFloatArray( data, typed, ref index, out error );
				break;
			case EType.Hashtable:
				result = ParseBinaryHashtable( data, typed, ref index, out error );
				break;
			case EType.ArrayList:
				result = ParseBinaryArrayList( data, typed, ref index, out error );
				break;
			default:
				XKLog.Log( "Error", "Unexpected type "+type );
				error = true;
				break;
			}
			return( result );
		}
		/// <summary>
		/// Parses the binary byte.
		/// </summary>
		/// <returns>
		/// The binary byte.
		/// </returns>
		/// <param name='data'>
		/// Data.
		/// </param>
		/// <param name='typed'>
		/// Typed.
		/// </param>
		/// <param name='index'>
		/// Index.
		/// </param>
		/// <param name='error'>
		/// Error.
		/// </param>
		public static byte ParseBinaryByte( byte[] data, bool typed, ref int index, out bool error )
		{
			error = false;
			if( typed )
			{
				EType type = (EType)data[index++];
				if( type != EType.Byte )
				{
					XKLog.Log( "Error", "Can't parse binary: byte type was expected (got "+type+")" );
					error = true;
					return( (byte)0 );
				}
			}
			// ---
			return( data[index++] );
		}
		/// <summary>
		/// Parses the binary short.
		/// </summary>
		/// <returns>
		/// The binary short.
		/// </returns>
		/// <param name='data'>
		/// Data.
		/// </param>
		/// <param name='typed'>
		/// Typed.
		/// </param>
		/// <param name='index'>
		/// Index.
		/// </param>
		/// <param name='error'>
		/// Error.
		/// </param>
		public static short ParseBinaryShort( byte[] data, bool typed, ref int index, out bool error )
		{
			error = false;
			if( typed )
			{
				EType type = (EType)data[index++];
				if( type != EType.Short )
				{
					XKLog.Log( "Error", "Can't parse binary: short type was expected (got "+type+")" );
					error = true;
					return( (short)0 );
				}
			}
			// ---
			short result = IPAddress.NetworkToHostOrder( BitConverter.ToInt16(data,index) );
			index += 2;
			// ---
			return( result );
		}
		/// <summary>
		/// Parses the binary int.
		/// </summary>
		/// <returns>
		/// The binary int.
		/// </returns>
		/// <param name='data'>
		/// Data.
		/// </param>
		/// <param name='typed'>
		/// Typed.
		/// </param>
		/// <param name='index'>
		/// Index.
		/// </param>
		/// <param name='error'>
		/// Error.
		/// </param>
		public static int ParseBinaryInt( byte[] data, bool typed, ref int index, out bool error )
		{
			error = false;
			int result = 0;
			if( typed )
			{
				EType type = (EType)data[index++];
				if( type != EType.Int )
				{
					XKLog.Log( "Error", "Can't parse binary: int type was expected (got "+type+")" );
					error = true;
					return( (int)0 );
				}
				// ---
				result = IPAddress.NetworkToHostOrder( BitConverter.ToInt32(data,index) );
				index += 4;
			}
			else
			{
				BinarySerializer.UnSerializeB( data, ref index, out result );
			}
			// ---
			return( result );
		}
		/// <summary>
		/// Parses the binary U int.
		/// </summary>
		/// <returns>
		/// The binary U int.
		/// </returns>
		/// <param name='data'>
		/// Data.
		/// </param>
		/// <param name='typed'>
		/// Typed.
		/// </param>
		/// <param name='index'>
		/// Index.
		/// </param>
		/// <param name='error'>
		/// Error.
		/// </param>
		public static uint ParseBinaryUInt( byte[] data, bool typed, ref int index, out bool error )
		{
			error = false;
			uint result = 0;
			if( typed )
			{
				EType type = (EType)data[index++];
				if( type != EType.UInt )
				{
					XKLog.Log( "Error", "Can't parse binary: uint type was expected (got "+type+")" );
					error = true;
					return( 0 );
				}
				// ---
				result = unchecked( (uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data,index)) );
				index += 4;
			}
			else
			{
				BinarySerializer.UnSerializeB( data, ref index, out result );
			}
			// ---
			return( result );
		}
		/// <summary>
		/// Parses the binary float.
		/// </summary>
		/// <returns>
		/// The binary float.
		/// </returns>
		/// <param name='data'>
		/// Data.
		/// </param>
		/// <param name='typed'>
		/// Typed.
		/// </param>
		/// <param name='index'>
		/// Index.
		/// </param>
		/// <param name='error'>
		/// Error.
		/// </param>
		public static float ParseBinaryFloat( byte[] data, bool typed, ref int index, out bool error )
		{
			error = false;
			if( typed )
			{
				EType type = (EType)data[index++];
				if( type != EType.Float )
				{
					XKLog.Log( "Error", "Can't parse binary: float type was expected (got "+type+")" );
					error = true;
					return( (float)0 );
				}
			}
			// ---
			float result = BitConverter.ToSingle( data, index );
			index += 4;
			// ---
			return( result );
		}
		/// <summary>
		/// Parses the binary double.
		/// </summary>
		/// <returns>
		/// The binary double.
		/// </returns>
		/// <param name='data'>
		/// Data.
		/// </param>
		/// <param name='typed'>
		/// Typed.
		/// </param>
		/// <param name='index'>
		/// Index.
		/// </param>
		/// <param name='error'>
		/// Error.
		/// </param>
		public static double ParseBinaryDouble( byte[] data, bool typed, ref int index, out bool error )
		{
			error = false;
			if( typed )
			{
				EType type = (EType)data[index++];
				if( type != EType.Double )
				{
					XKLog.Log( "Error", "Can't parse binary: double type was expected (got "+type+")" );
					error = true;
					return( (double)0 );
				}
			}
			// ---
			double result = BitConverter.ToDouble( data, index );
			index += 8;
			// ---
			return( result );
		}
		/// <summary>
		/// Parses the binary string.
		/// </summary>
		/// <returns>
		/// The binary string.
		/// </returns>
		/// <param name='data'>
		/// Data.
		/// </param>
		/// <param name='typed'>
		/// Typed.
		/// </param>
		/// <param name='index'>
		/// Index.
		/// </param>
		/// <param name='error'>
		/// Error.
		/// </param>
		public static string ParseBinaryString( byte[] data, bool typed, ref int index, out bool error )
		{
			error = false;
			if( typed )
			{
				EType type = (EType)data[index++];
				if( type != EType.String )
				{
					XKLog.Log( "Error", "Can't parse binary: string type was expected (got "+type+")" );
					error = true;
					return( "" );
				}
			}
			// ---
			int length = ParseBinaryInt( data, typed, ref index, out error );
			if( error )
				return( "" );
			// ---
			if( length < 0 || length > data.Length - index )
			{
				XKLog.Log( "Error", "ParseBinaryString: invalid string length "+length );
				error = true;
				return( "" );
			}
			// ---
			string result = Encoding.UTF8.GetString( data, index, length );
			index += length;
			// ---
			return( result );
		}
		/// <summary>
		/// Parses the binary string.
		/// </summary>
		/// <returns>
		/// The binary string.
		/// </returns>
		/// <param name='data'>
		/// Data.
		/// </param>
		/// <param name='typed'>
		/// Typed.
		/// </param>
		/// <param name='index'>
		/// Index.
		/// </param>
		/// <param name='error'>
		/// Error.
		/// </param>
		public static StringUtf16 ParseBinaryStringUtf16( byte[] data, bool typed, ref int index, out bool error )
		{
			error = false;
			if( typed )
			{
				EType type = (EType)data[index++];
				if( type != EType.StringUtf16 )
				{
					XKLog.Log( "Error", "Can't parse binary: StringUtf16 type was expected (got "+type+")" );
					error = true;
					return( "" );
				}
			}
			// ---
			int length = ParseBinaryInt( data, typed, ref index, out error );
			if( error )
				return( "" );
			// ---
			if( length < 0 || length > data.Length - index )
			{
				XKLog.Log( "Error", "ParseBinaryStringUtf16: invalid string length "+length );
				error = true;
				return( "" );
			}
			// ---
			StringUtf16 result = Encoding.Unicode.GetString( data, index, length );
			index += length;
			// ---
			return( result );
		}
		/// <summary>
		/// Parses the binary vector2.
		/// </summary>
		/// <returns>
		/// The binary vector2.
		/// </returns>
		/// <param name='data'>
		/// Data.
		/// </param>
		/// <param name='typed'>
		/// Typed.
		/// </param>
		/// <param name='index'>
		/// Index.
		/// </param>
		/// <param name='error'>
		/// Error.
		/// </param>
		public static Vector2 ParseBinaryVector2( byte[] data, bool typed, ref int index, out bool error )
		{
			error = false;
			if( typed )
			{
				EType type = (EType)data[index++];
				if( type != EType.Vector2 )
				{
					XKLog.Log( "Error", "Can't parse binary: Vector2 type was expected (got "+type+")" );
					error = true;
					return( Vector2.zero );
				}
			}
			// ---
			Vector2 result = new Vector2();
			// ---
			result.x = ParseBinaryFloat( data, false, ref index, out error );
			if( error )
				return( Vector2.zero );
			result.y = ParseBinaryFloat( data, false, ref index, out error );
			if( error )
				return( Vector2.zero );
			// ---
			return( result );
		}
		/// <summary>
		/// Parses the binary vector3.
		/// </summary>
		/// <returns>
		/// The binary vector3.
		/// </returns>
		/// <param name='data'>
		/// Data.
		/// </param>
		/// <param name='typed'>
		/// Typed.
		/// </param>
		/// <param name='index'>
		/// Index.
		/// </param>
		/// <param name='error'>
		/// Error.
		/// </param>
		public static Vector3 ParseBinaryVector3( byte[] data, bool typed, ref int index, out bool error )
		{
			error = false;
			if( typed )
			{
				EType type = (EType)data[index++];
				if( type != EType.Vector3 )
				{
					XKLog.Log( "Error", "Can't parse binary: Vector3 type was expected (got "+type+")" );
					error = true;
					return( Vector3.zero );
				}
			}
			// ---
			Vector3 result = new Vector3();
			// ---
			result.x = ParseBinaryFloat( data, false, ref index, out error );
			if( error )
				return( Vector3.zero );
			result.y = ParseBinaryFloat( data, false, ref index, out error );
			if( error )
				return( Vector3.zero );
			result.z = ParseBinaryFloat( data, false, ref index, out error );
			if( error )
				return( Vector3.zero );
			// ---
			return( result );
		}
		/// <summary>
		/// Parses the binary byte array.
		/// </summary>
		/// <returns>
		/// The binary byte array.
		/// </returns>
		/// <param name='data'>
		/// Data.
		/// </param>
		/// <param name='typed'>
		/// Typed.
		/// </param>
		/// <param name='index'>
		/// Index.
		/// </param>
		/// <param name='error'>
		/// Error.
		/// </param>
		public static byte[] ParseBinaryByteArray( byte[] data, bool typed, ref int index, out bool error )
		{
			error = false;
			if( typed )
			{
				EType type = (EType)data[index++];
				if( type != EType.ByteArray )
				{
					XKLog.Log( "Error", "Can't parse binary: ByteArray type was expected (got "+type+")" );
					error = true;
					return( null );
				}
			}
			// ---
			int length = (int)ParseBinaryInt( data, false, ref index, out error );
			if( error )
			{
				XKLog.Log( "Error", "ParseBinaryByteArray: couldn't parse array length" );
				return( null );
			}
			// ---
			if( length < 0 || length > data.Length - index )
			{
				XKLog.Log( "Error", "ParseBinaryByteArray: invalid array length "+length );
				error = true;
				return( null );
			}
			// ---
			byte[] result = new byte[length];
			Array.Copy(data, index, result, 0, length);
			index += length;
			// ---
			return( result );
		}
		/// <summary>
		/// Parses the binary int array.
		/// </summary>
		/// <returns>
		/// The binary int array.
		/// </returns>
		/// <param name='data'>
		/// Data.
		/// </param>
		/// <param name='typed'>
		/// Typed.
		/// </param>
		/// <param name='index'>
		/// Index.
		/// </param>
		/// <param name='error'>
		/// Error.
		/// </param>
		public static int[] ParseBinaryIntArray( byte[] data, bool typed, ref int index, out bool error )
		{
			error = false;
			if( typed )
			{
				EType type = (EType)data[index++];
				if( type != EType.IntArray )
				{
					XKLog.Log( "Error", "Can't parse binary: IntArray type was expected (got "+type+")" );
					error = true;
					return( null );
				}
			}
			// ---
			int length = (int)ParseBinaryInt( data, false, ref index, out error );
			if( error )
			{
				XKLog.Log( "Error", "ParseBinaryInt: couldn't parse array length" );
				return( null );
			}
			// ---
			if( length < 0 || length > data.Length - index )
			{
				XKLog.Log( "Error", "ParseBinaryIntArray: invalid array length "+length );
				error = true;
				return( null );
			}
			// ---
			int[] result = new int[length];
			int i;
			for( i=0; i<length; i++ )
			{
				result[i] = ParseBinaryInt( data, false, ref index, out error );
				if( error )
				{
					XKLog.Log( "Error", "ParseBinaryIntArray: couldn't parse interger "+i+"/"+length );
					return( null );
				}
			}
			// ---
			return( result );
		}
		/// <summary>
		/// Parses the binary float array.
		/// </summary>
		/// <returns>
		/// The binary float array.
		/// </returns>
		/// <param name='data'>
		/// Data.
		/// </param>
		/// <param name='typed'>
		/// Typed.
		/// </param>
		/// <param name='index'>
		/// Index.
		/// </param>
		/// <param name='error'>
		/// Error.
		/// </param>
		public static float[] ParseBinaryFloatArray( byte[] data, bool typed, ref int index, out bool error )
		{
			error = false;
			if( typed )
			{
				EType type = (EType)data[index++];
				if( type != EType.FloatArray )
				{
					XKLog.Log( "Error", "Can't parse binary: FloatArray type was expected (got "+type+")" );
					error = true;
					return( null );
				}
			}
			// ---
			int length = (int)ParseBinaryInt( data, false, ref index, out error );
			if( error )
			{
				XKLog.Log( "Error", "ParseBinaryFloatArray: couldn't parse array length" );
				return( null );
			}
			// ---
			if( length < 0 || length > (data.Length - index) / 4 )
			{
				XKLog.Log( "Error", "ParseBinaryFloatArray: invalid array length "+length );
				error = true;
				return( null );
			}
			// ---
			float[] result = new float[length];
			int i;
			for( i=0; i<length; i++ )
			{
				result[i] = ParseBinaryFloat( data, false, ref index, out error );
				if( error )
				{
					XKLog.Log( "Error", "ParseBinaryFloatArray: couldn't parse interger "+i+"/"+length );
					return( null );
				}
			}
			// ---
			return( result );
		}
		/// <summary>
		/// Parses the binary hashtable.
		/// </summary>
		/// <returns>
		/// The binary hashtable.
		/// </returns>
		/// <param name='data'>
		/// Data.
		/// </param>
		/// <param name='index'>
		/// Index.
		/// </param>
		/// <param name='error'>
		/// Error.
		/// </param>
		public static Hashtable ParseBinaryHashtable( byte[] data, ref int index, out bool error )
		{
			return( ParseBinaryHashtable( data, true, ref index, out error ) );
		}
		/// <summary>
		/// Parses the binary hashtable.
		/// </summary>
		/// <returns>
		/// The binary hashtable.
		/// </returns>
		/// <param name='data'>
		/// Data.
		/// </param>
		/// <param name='typed'>
		/// Typed.
		/// </param>
		/// <param name='index'>
		/// Index.
		/// </param>
		/// <param name='error'>
		/// Error.
		/// </param>
		public static Hashtable ParseBinaryHashtable( byte[] data, bool typed, ref int index, out bool error )
		{
			error = false;
			Hashtable result = new Hashtable();
			// ---
			if( data.Length == 0 )
			{
				// empty data
				return( result );
			}
			// ---
			if( typed )
			{
				EType type = (EType)data[index++];
				if( type != EType.Hashtable )
				{
					XKLog.Log( "Error", "Can't parse binary: hashtable type was expected (got "+type+")" );
					error = true;
					return( result );
				}
			}
			// ---
			int count = ParseBinaryInt( data, typed, ref index, out error );
			if( error )
			{
				return( result );
			}
			// ---
			if( count < 0 || count > data.Length - index )
			{
				XKLog.Log( "Error", "ParseBinaryHashtable: invalid entry count "+count );
				error = true;
				return( result );
			}
			// ---
			int i;
			for( i=0; i<count; i++ )
			{
				EType type = (EType)data[index++];
				if( type != EType.Key )
				{
					XKLog.Log( "Error", "Can't parse binary: key type was expected (got "+type+")" );
					error = true;
					return( result );
				}
				// ---
				object key = ParseBinary( data, ref index, out error );
				if( error )
				{
					result.Clear();
					return( result );
				}
				// ---
				type = (EType)data[index++];
				if( type != EType.Value )
				{
					XKLog.Log( "Error", "Can't parse binary: value type was expected (got "+type+")" );
					error = true;
					return( result );
				}
				// ---
				object val = ParseBinary( data, ref index, out error );
				if( error )
				{
					result.Clear();
					return( result );
				}
				// ---
				result.Add( key, val );
			}
			// ---
			return( result );
		}
		/// <summary>
		/// Parses the binary ArrayList.
		/// </summary>
		/// <returns>
		/// The binary ArrayList.
		/// </returns>
		/// <param name='data'>
		/// Data.
		/// </param>
		/// <param name='typed'>
		/// Typed.
		/// </param>
		/// <param name='index'>
		/// Index.
		/// </param>
		/// <param name='error'>
		/// Error.
		/// </param>
		public static ArrayList  ParseBinaryArrayList( byte[] data, bool typed, ref int index, out bool error )
		{
			error = false;
			ArrayList result = new ArrayList();
			// ---
			if( data.Length == 0 )
			{
				// empty data
				return( result );
			}
			// ---
			if( typed )
			{
				EType type = (EType)data[index++];
				if( type != EType.ArrayList )
				{
					XKLog.Log( "Error", "Can't parse binary: arraylist type was expected (got "+type+")" );
					error = true;
					return( result );
				}
			}
			// ---
			int count = ParseBinaryInt( data, typed, ref index, out error );
			if( error )
			{
				return( result );
			}
			// ---
			int i;
			for( i=0; i<count; i++ )
			{
				object val = ParseBinary( data, ref index, out error );
				if( error )
				{
					result.Clear();
					return( result );
				}
				// ---
				result.Add( val );
			}
			// ---
			return( result );
		}
		#endregion
	}
}
