/*
 * Per-instance variation data for GPU-instanced trees: a managed array sized by
 * InitializeBufferAndArray is filled per index, copied into a compute buffer by index range and
 * bound to a material property block, with resize and release calls.
 */
using GPUInstancer;

namespace Garrato.FoliageV2
{
	public interface ITreeVariationData
	{
		void InitializeBufferAndArray(int count, bool setDefaults = true);
		void SetInstanceData(int index, object data);
		void SetBufferData(int managedBufferStartIndex, int computeBufferStartIndex, int count);
        // UnityEngine.MaterialPropertyBlock to not conflict with some namespaces.
		void SetVariation(UnityEngine.MaterialPropertyBlock mpb);
		void SetNewBufferSize(int newCount);
		GPUInstancerPrototype GetPrototype();
		string GetBufferName();
		void ReleaseBuffer();
    }
}
