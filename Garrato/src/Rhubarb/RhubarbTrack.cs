/*
 * Parses mouth-shape keyframes from text line by line, then, for a playback time, picks the two
 * shapes to blend and the blend amount.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Rhubarb
{
	[Serializable]
	public class RhubarbTrack
	{
		public List<RhubarbKeyframe> keyframes;

		public void Deserialize(string text)
		{
			keyframes = new List<RhubarbKeyframe>();
			// Splits on both Windows and Unix line endings, and drops any line whose keyframe
			// parse fails.
			string[] lines = text.Split(new string[2] { "\r\n", "\n" }, StringSplitOptions.None);
			for (int i = 0; i < lines.Length; i++)
			{
				RhubarbKeyframe keyframe = new RhubarbKeyframe();
				if (keyframe.Deserialize(lines[i]))
				{
					keyframes.Add(keyframe);
				}
			}
		}

		public void GetActiveKeyframe(float time, out MouthShape shapeA, out MouthShape shapeB, out float lerp)
		{
			// Frames are hundredths of a second, so 0.15 s is frame 15; keyframes must hold at
			// least one entry.
			float frame = time / 0.01f;
			if (frame < (float)keyframes[0].frame)
			{
				shapeA = MouthShape.A;
				shapeB = keyframes[0].phoneme;
				lerp = frame / (float)keyframes[0].frame;
				return;
			}
			int bottomRange = 0;
			int topRange = keyframes.Count - 1;
			if (frame > (float)keyframes[topRange].frame)
			{
				shapeA = keyframes[topRange].phoneme;
				shapeB = keyframes[topRange].phoneme;
				lerp = 0f;
				return;
			}
			// Binary search: with frames 0, 10, 20 and frame 15, middle 1 moves bottomRange to 1,
			// giving the shapes of keyframes 0 and 1 and lerp (15-10)/(10-0) = 0.5.
			while (topRange - bottomRange > 1)
			{
				int middle = bottomRange + (topRange - bottomRange) / 2;
				if ((float)keyframes[middle].frame < frame)
				{
					bottomRange = middle;
				}
				else
				{
					topRange = middle;
				}
			}
			if (bottomRange > 0)
			{
				shapeA = keyframes[bottomRange - 1].phoneme;
				lerp = (frame - (float)keyframes[bottomRange].frame) / ((float)keyframes[bottomRange].frame - (float)keyframes[bottomRange - 1].frame);
			}
			else
			{
				shapeA = MouthShape.A;
				lerp = 1f;
			}
			shapeB = keyframes[bottomRange].phoneme;
		}
	}
}
