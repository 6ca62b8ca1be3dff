/*
 * Packs vectors and rotations into fixed-point integer arrays or comma-separated strings for
 * saving, and unpacks them again. Each component is multiplied by a precision and rounded. The
 * default precision is 10 and is then left out of the output; any other precision is stored as a
 * fourth entry, which the readers use in place of 10.
 */
using UnityEngine;
using System;

namespace Garrato
{
	[Serializable]
	public class SaveHelpers
	{
		public static Vector3 GetVector3(int[] data)
		{
			int precision = 10;
			if (data.Length > 3)
			{
				precision = data[3];
			}
			float x = (float)data[0] / precision;
			float y = (float)data[1] / precision;
			float z = (float)data[2] / precision;
			return new Vector3(x, y, z);
		}
		/// <summary>
		/// Passing -1 selects the default. For example, (1.234, 0, -2.5) gives [12, 0, -25], which
		/// reads back as (1.2, 0, -2.5); with precision 100 it gives [123, 0, -250, 100].
		/// </summary>
		public static int[] GetVector3Raw(Vector3 data, int precision = -1)
		{
			int length = 4;
			if (precision == -1)
			{
				length = 3;
				precision = 10;
			}
			int[] dataArray = new int[length];
			dataArray[0] = Mathf.RoundToInt(data.x * precision);
			dataArray[1] = Mathf.RoundToInt(data.y * precision);
			dataArray[2] = Mathf.RoundToInt(data.z * precision);
			if (length > 3)
			{
				dataArray[3] = precision;
			}
			return dataArray;
		}

		public static Quaternion GetQuaternion(int[] data)
		{
			return Quaternion.Euler(GetVector3(data));
		}
		/// <summary>
		/// Rotations are stored as Euler angles, so at the default precision each angle keeps a
		/// tenth of a degree.
		/// </summary>
		public static int[] GetQuaternionRaw(Quaternion data, int precision = -1)
		{
			return GetVector3Raw(data.eulerAngles, precision);
		}

		public static Vector3 GetVector3(string data)
		{
			int precision = 10;
			var args = data.Split(',');
			if (args.Length > 3)
			{
				precision = int.Parse(args[3]);
			}
			float x = float.Parse(args[0]) / precision;
			float y = float.Parse(args[1]) / precision;
			float z = float.Parse(args[2]) / precision;
			return new Vector3(x, y, z);
		}
		public static string GetVector3String(Vector3 data, int precision = -1)
		{
			int length = 4;
			if (precision == -1)
			{
				length = 3;
				precision = 10;
			}
			string a = "";
			a += Mathf.RoundToInt(data.x * precision).ToString() + ",";
			a += Mathf.RoundToInt(data.y * precision).ToString() + ",";
			a += Mathf.RoundToInt(data.z * precision).ToString();
			if (length > 3)
			{
				a += "," + precision;
			}
			return a;
		}

		public static Quaternion GetQuaternion(string data)
		{
			return Quaternion.Euler(GetVector3(data));
		}
		public static string GetQuaternionString(Quaternion data, int precision = -1)
		{
			return GetVector3String(data.eulerAngles, precision);
		}
	}
}
