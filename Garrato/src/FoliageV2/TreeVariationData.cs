using System;
using GPUInstancer;
using UnityEngine;

namespace Garrato.FoliageV2
{
	/// <summary>
	/// One value per tree instance of a prototype (a leaf colour, say), kept in a managed array and
	/// copied to a buffer that the prototype's renderers read under the buffer's name.
	/// </summary>
	public class TreeVariationData<T> : ITreeVariationData where T : struct
	{
		private readonly GPUInstancerPrototype prototype;
		private readonly string bufferName;
		private readonly T defaultValue;
		private T[] dataArray;
		private ComputeBuffer buffer;

		public TreeVariationData(GPUInstancerPrototype prototype, string bufferName, T defaultValue)
		{
			this.prototype = prototype;
			this.bufferName = bufferName;
			this.defaultValue = defaultValue;
		}

		/// <summary>
		/// Takes the given values as the managed array and makes a buffer of the same size.
		/// </summary>
		public void SetArrayAndInitializeBuffer(T[] values)
		{
			dataArray = values;
			ReleaseBuffer();
			buffer = new ComputeBuffer(Math.Max(values.Length, 1), System.Runtime.InteropServices.Marshal.SizeOf(typeof(T)));
		}

		public void InitializeBufferAndArray(int count, bool setDefaults = true)
		{
			T[] values = new T[count];
			if (setDefaults)
			{
				for (int i = 0; i < count; i++)
				{
					values[i] = defaultValue;
				}
			}
			SetArrayAndInitializeBuffer(values);
		}

		public void SetInstanceData(int index, object data)
		{
			dataArray[index] = (T)data;
		}

		public void SetBufferData(int managedBufferStartIndex, int computeBufferStartIndex, int count)
		{
			buffer.SetData(dataArray, managedBufferStartIndex, computeBufferStartIndex, count);
		}

		public void SetVariation(MaterialPropertyBlock mpb)
		{
			mpb.SetBuffer(bufferName, buffer);
		}

		/// <summary>
		/// Keeps the values that still fit and fills new entries with the default.
		/// </summary>
		public void SetNewBufferSize(int newCount)
		{
			T[] values = new T[newCount];
			int kept = dataArray == null ? 0 : Math.Min(dataArray.Length, newCount);
			if (kept > 0)
			{
				Array.Copy(dataArray, values, kept);
			}
			for (int i = kept; i < newCount; i++)
			{
				values[i] = defaultValue;
			}
			SetArrayAndInitializeBuffer(values);
			SetBufferData(0, 0, newCount);
		}

		public GPUInstancerPrototype GetPrototype()
		{
			return prototype;
		}

		public string GetBufferName()
		{
			return bufferName;
		}

		public void ReleaseBuffer()
		{
			if (buffer != null)
			{
				buffer.Release();
				buffer = null;
			}
		}
	}
}
