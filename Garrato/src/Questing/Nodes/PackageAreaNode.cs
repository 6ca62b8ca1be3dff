/*
 * Builds a PackageArea value from input ports. Which ports exist depends on the position type and
 * area type chosen on the node.
 */
using System;
using FlowCanvas;
using UnityEngine;
using Garrato.Nodes;
using Garrato.AI;
using ParadoxNotion.Design;
using Garrato.RecordSystem;

namespace Garrato.Questing.Nodes
{
	[Category("Quest")]
	[Name("Package Area Constructor", 0)]
	[ExecutionPriority(1)]
	public class PackageAreaNode : RaltadexFlowNode
	{
		[HideInInspector]
		public PackageArea.PackageAreaPositionType positionType;
		[HideInInspector]
		public PackageArea.PackageAreaType type;
		private ValueInput<Vector3> positionInput;
		private ValueInput<Vector3> sizeInput;
		private ValueInput<float> radiusInput;
		private ValueInput<RecordReference> recordReferenceInput;
		protected override void RegisterPorts()
		{
			positionInput = AddValueInput<Vector3>("Position", "");

			AddValueOutput<PackageArea>("Convert", GetArea, "");

			// Absolute and Relative positions take a radius for a sphere or a size for any other
			// shape, while a VolumeRecord position takes a record reference instead; ports that
			// are not created stay null.
			if (positionType == PackageArea.PackageAreaPositionType.Absolute || positionType == PackageArea.PackageAreaPositionType.Relative)
			{
				if (type == PackageArea.PackageAreaType.Sphere)
					radiusInput = AddValueInput<float>("Radius", "");
				else
					sizeInput = AddValueInput<Vector3>("Size", "");
			} else if (positionType == PackageArea.PackageAreaPositionType.VolumeRecord)
			{
				recordReferenceInput = AddValueInput<RecordReference>("Volume Record", "");
			}
		}

		private PackageArea GetArea()
		{
			// Inputs left null by RegisterPorts fall back to 0, Vector3.zero or a null record, so
			// a sphere area, for example, gets a zero scale.
			return new PackageArea()
			{
				positionType = positionType,
				areaType = type,
				position = positionInput.value,
				volumeRecord = recordReferenceInput?.value,
				radius = radiusInput?.value ?? 0,
				scale = sizeInput?.value ?? Vector3.zero
			};
		}
	}
}
