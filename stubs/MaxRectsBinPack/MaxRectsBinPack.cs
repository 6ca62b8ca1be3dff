// Stand-in for the MaxRectsBinPack script (maximal-rectangles bin packing): packs rectangles into a fixed bin for real.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Packs rectangles into a width x height bin. The free space is kept as a list of maximal free
/// rectangles (they may overlap); each insert picks a free rectangle by the chosen heuristic, then
/// splits every free rectangle the new one overlaps and drops free rectangles contained in others.
/// </summary>
public class MaxRectsBinPack
{
    public enum FreeRectChoiceHeuristic
    {
        RectBestShortSideFit,
        RectBestLongSideFit,
        RectBestAreaFit,
        RectBottomLeftRule,
        RectContactPointRule
    }

    public int binWidth;
    public int binHeight;
    public bool allowRotations;

    public List<Rect> usedRectangles = new List<Rect>();
    public List<Rect> freeRectangles = new List<Rect>();

    public MaxRectsBinPack(int width, int height, bool rotations = true)
    {
        Init(width, height, rotations);
    }

    public void Init(int width, int height, bool rotations = true)
    {
        binWidth = width;
        binHeight = height;
        allowRotations = rotations;
        usedRectangles.Clear();
        freeRectangles.Clear();
        freeRectangles.Add(new Rect(0, 0, width, height));
    }

    /// <summary>
    /// Places a width x height rectangle (possibly turned, when rotations are allowed) and returns
    /// where it went; a rectangle of zero size when it does not fit.
    /// </summary>
    public Rect Insert(int width, int height, FreeRectChoiceHeuristic method)
    {
        Rect best = new Rect();
        float bestScore1 = float.MaxValue, bestScore2 = float.MaxValue;
        if (width <= 0 || height <= 0) return best;

        foreach (Rect free in freeRectangles)
        {
            TryCandidate(free, width, height, method, ref best, ref bestScore1, ref bestScore2);
            if (allowRotations) TryCandidate(free, height, width, method, ref best, ref bestScore1, ref bestScore2);
        }

        if (best.height == 0) return best;
        Place(best);
        return best;
    }

    /// <summary>The share of the bin covered by placed rectangles, 0..1.</summary>
    public float Occupancy()
    {
        float used = 0f;
        foreach (Rect r in usedRectangles) used += r.width * r.height;
        return binWidth * binHeight > 0 ? used / (binWidth * binHeight) : 0f;
    }

    void TryCandidate(Rect free, int w, int h, FreeRectChoiceHeuristic method, ref Rect best, ref float bestScore1, ref float bestScore2)
    {
        if (free.width < w || free.height < h) return;

        float leftoverX = free.width - w, leftoverY = free.height - h;
        float score1, score2;
        switch (method)
        {
            case FreeRectChoiceHeuristic.RectBestLongSideFit:
                score1 = Mathf.Max(leftoverX, leftoverY);
                score2 = Mathf.Min(leftoverX, leftoverY);
                break;
            case FreeRectChoiceHeuristic.RectBestAreaFit:
                score1 = free.width * free.height - w * h;
                score2 = Mathf.Min(leftoverX, leftoverY);
                break;
            case FreeRectChoiceHeuristic.RectBottomLeftRule:
                score1 = free.y + h;
                score2 = free.x;
                break;
            case FreeRectChoiceHeuristic.RectContactPointRule:
                // More contact with the bin edges and placed rectangles is better; scores are minimised.
                score1 = -ContactScore(free.x, free.y, w, h);
                score2 = 0f;
                break;
            default:
                score1 = Mathf.Min(leftoverX, leftoverY);
                score2 = Mathf.Max(leftoverX, leftoverY);
                break;
        }

        if (score1 < bestScore1 || (score1 == bestScore1 && score2 < bestScore2))
        {
            best = new Rect(free.x, free.y, w, h);
            bestScore1 = score1;
            bestScore2 = score2;
        }
    }

    float ContactScore(float x, float y, float w, float h)
    {
        float score = 0f;
        if (x == 0 || x + w == binWidth) score += h;
        if (y == 0 || y + h == binHeight) score += w;
        foreach (Rect used in usedRectangles)
        {
            if (used.x == x + w || used.x + used.width == x)
                score += SharedLength(used.y, used.y + used.height, y, y + h);
            if (used.y == y + h || used.y + used.height == y)
                score += SharedLength(used.x, used.x + used.width, x, x + w);
        }
        return score;
    }

    static float SharedLength(float aStart, float aEnd, float bStart, float bEnd)
    {
        return Mathf.Max(0f, Mathf.Min(aEnd, bEnd) - Mathf.Max(aStart, bStart));
    }

    void Place(Rect placed)
    {
        var next = new List<Rect>();
        foreach (Rect free in freeRectangles)
        {
            if (!Overlaps(free, placed))
            {
                next.Add(free);
                continue;
            }
            // The parts of the free rectangle left, right, below and above the placed one.
            if (placed.x > free.x) next.Add(new Rect(free.x, free.y, placed.x - free.x, free.height));
            if (placed.xMax < free.xMax) next.Add(new Rect(placed.xMax, free.y, free.xMax - placed.xMax, free.height));
            if (placed.y > free.y) next.Add(new Rect(free.x, free.y, free.width, placed.y - free.y));
            if (placed.yMax < free.yMax) next.Add(new Rect(free.x, placed.yMax, free.width, free.yMax - placed.yMax));
        }

        // Drops free rectangles that lie inside another one.
        freeRectangles.Clear();
        for (int i = 0; i < next.Count; i++)
        {
            bool contained = false;
            for (int j = 0; j < next.Count && !contained; j++)
            {
                if (i == j) continue;
                // Of two equal rectangles only the first is kept.
                contained = Contains(next[j], next[i]) && (!Contains(next[i], next[j]) || j < i);
            }
            if (!contained) freeRectangles.Add(next[i]);
        }

        usedRectangles.Add(placed);
    }

    static bool Overlaps(Rect a, Rect b)
    {
        return a.x < b.xMax && b.x < a.xMax && a.y < b.yMax && b.y < a.yMax;
    }

    static bool Contains(Rect outer, Rect inner)
    {
        return inner.x >= outer.x && inner.y >= outer.y && inner.xMax <= outer.xMax && inner.yMax <= outer.yMax;
    }
}
