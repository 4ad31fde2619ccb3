/*
 * Turns text stroke definitions into polylines and advance widths for drawing labels. Each
 * character is parsed on its first use and cached, and Width and Lines both read through that
 * cache. CanShow lets callers test a character first: one without a definition still gets a width
 * of 1.6 and no strokes, the same as a space.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InstantCamera;

// Stroke font in label units (x ∈ [0,3], y ∈ [0,5], baseline y=0); lookups are case-insensitive.
internal static class Glyphs
{
    /// <summary>
    /// In each definition, strokes are split by ';', points by spaces and coordinates by ','. A few
    /// points go past the stated ranges, such as the tails of Q and the comma, which fall below the
    /// baseline.
    /// </summary>
    static readonly Dictionary<char, string> Defs = new()
    {
        ['A']="0,0 0,3.8 1.2,5 1.8,5 3,3.8 3,0;0,2.4 3,2.4", ['B']="0,0 0,5 2.2,5 2.8,4.4 2.8,3.1 2.2,2.5 0,2.5;2.2,2.5 3,1.8 3,0.6 2.4,0 0,0",
        ['C']="3,4.3 2.3,5 0.7,5 0,4.3 0,0.7 0.7,0 2.3,0 3,0.7", ['D']="0,0 0,5 1.8,5 3,3.8 3,1.2 1.8,0 0,0",
        ['E']="3,0 0,0 0,5 3,5;0,2.5 2.2,2.5", ['F']="0,0 0,5 3,5;0,2.5 2.2,2.5",
        ['G']="3,4.3 2.3,5 0.7,5 0,4.3 0,0.7 0.7,0 2.3,0 3,0.7 3,2.2 1.7,2.2", ['H']="0,0 0,5;3,0 3,5;0,2.5 3,2.5",
        ['I']="0.6,5 2.4,5;1.5,5 1.5,0;0.6,0 2.4,0", ['J']="0.8,5 3,5;2.2,5 2.2,0.7 1.5,0 0.7,0 0,0.7 0,1.2",
        ['K']="0,0 0,5;3,5 0,2;1,2.9 3,0", ['L']="0,5 0,0 3,0",
        ['M']="0,0 0,5 1.5,2.8 3,5 3,0", ['N']="0,0 0,5 3,0 3,5",
        ['O']="0.7,0 2.3,0 3,0.7 3,4.3 2.3,5 0.7,5 0,4.3 0,0.7 0.7,0",
        ['P']="0,0 0,5 2.3,5 3,4.3 3,3.2 2.3,2.5 0,2.5", ['Q']="0.7,0 2.3,0 3,0.7 3,4.3 2.3,5 0.7,5 0,4.3 0,0.7 0.7,0;1.8,1.2 3.1,-0.2",
        ['R']="0,0 0,5 2.3,5 3,4.3 3,3.2 2.3,2.5 0,2.5;1.3,2.5 3,0",
        ['S']="3,4.3 2.3,5 0.7,5 0,4.3 0,3.2 0.7,2.5 2.3,2.5 3,1.8 3,0.7 2.3,0 0.7,0 0,0.7",
        ['T']="0,5 3,5;1.5,5 1.5,0", ['U']="0,5 0,0.7 0.7,0 2.3,0 3,0.7 3,5",
        ['V']="0,5 1.5,0 3,5", ['W']="0,5 0.6,0 1.5,3 2.4,0 3,5",
        ['X']="0,5 3,0;0,0 3,5", ['Y']="0,5 1.5,2.6 3,5;1.5,2.6 1.5,0", ['Z']="0,5 3,5 0,0 3,0",
        ['0']="0.7,0 2.3,0 3,0.7 3,4.3 2.3,5 0.7,5 0,4.3 0,0.7 0.7,0", ['1']="0.7,4 1.7,5 1.7,0;0.7,0 2.7,0",
        ['2']="0,4.3 0.7,5 2.3,5 3,4.3 3,3.3 0,0 3,0", ['3']="0,4.3 0.7,5 2.3,5 3,4.3 3,3.2 2.3,2.5 1,2.5;2.3,2.5 3,1.8 3,0.7 2.3,0 0.7,0 0,0.7",
        ['4']="2.3,0 2.3,5 0,1.5 3,1.5", ['5']="3,5 0,5 0,2.8 2.3,2.8 3,2.1 3,0.7 2.3,0 0.7,0 0,0.7",
        ['6']="2.8,4.6 2.2,5 0.7,5 0,4.3 0,0.7 0.7,0 2.3,0 3,0.7 3,2 2.3,2.7 0.7,2.7 0,2", ['7']="0,5 3,5 1.2,0",
        ['8']="0.7,2.5 0,3.2 0,4.3 0.7,5 2.3,5 3,4.3 3,3.2 2.3,2.5 0.7,2.5 0,1.8 0,0.7 0.7,0 2.3,0 3,0.7 3,1.8 2.3,2.5",
        ['9']="0.2,0.4 0.8,0 2.3,0 3,0.7 3,4.3 2.3,5 0.7,5 0,4.3 0,3 0.7,2.3 2.3,2.3 3,3",
        ['!']="0.5,5 0.5,1.5;0.5,0.35 0.5,0", ['.']="0.4,0.35 0.4,0", ['\'']="0.4,5 0.4,3.8", ['-']="0.3,2.5 2.2,2.5",
        [',']="0.6,0.5 0.2,-0.7", ['?']="0,4.3 0.7,5 2.3,5 3,4.3 3,3.4 1.5,2.2 1.5,1.4;1.5,0.35 1.5,0", [':']="0.5,3.4 0.5,3.05;0.5,0.35 0.5,0",
        ['#']="0.8,0 1.2,5;2,0 2.4,5;0,1.6 3,1.6;0,3.4 3,3.4", ['/']="0,0 2.4,5",
        ['+']="0.2,2.5 2.6,2.5;1.4,1.3 1.4,3.7", ['&']="3,0 0.6,3.6 0.6,4.4 1.2,5 1.8,5 2.4,4.4 2.4,3.8 0,1.6 0,0.6 0.6,0 1.6,0 3,1.6"
    };

    /// <summary>
    /// Keyed by the uppercased character, so 'a' and 'A' share one entry, and characters without a
    /// definition are cached too.
    /// </summary>
    static readonly Dictionary<char, (List<Vector2[]> strokes, float adv)> Parsed = new();

    static (List<Vector2[]> strokes, float adv) Get(char c)
    {
        c = char.ToUpperInvariant(c);
        if (Parsed.TryGetValue(c, out var g)) return g;
        var strokes = new List<Vector2[]>();
        var adv = 1.6f;
        if (Defs.TryGetValue(c, out var def))
        {
            // The advance is the largest x among the points, so 'I' gets 2.4 and '.' gets 0.4,
            // which the floor below raises to 0.8.
            adv = 0;
            foreach (var stroke in def.Split(';'))
            {
                var pts = new List<Vector2>();
                foreach (var p in stroke.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                {
                    var xy = p.Split(',');
                    // InvariantCulture makes "1.5" parse with a dot under any system locale.
                    var v = new Vector2(float.Parse(xy[0], System.Globalization.CultureInfo.InvariantCulture),
                        float.Parse(xy[1], System.Globalization.CultureInfo.InvariantCulture));
                    pts.Add(v);
                    adv = Mathf.Max(adv, v.x);
                }
                // A stroke with fewer than two points cannot form a line and is dropped.
                if (pts.Count >= 2) strokes.Add(pts.ToArray());
            }
            adv = Mathf.Max(adv, 0.8f);
        }
        Parsed[c] = (strokes, adv);
        return Parsed[c];
    }
    public static bool CanShow(char c) => c == ' ' || Defs.ContainsKey(char.ToUpperInvariant(c));
    public static float Width(char c) => Get(c).adv;
    public static List<Vector2[]> Lines(char c) => Get(c).strokes;
}
