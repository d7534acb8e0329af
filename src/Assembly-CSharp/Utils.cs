/*
 * Static helpers for UI opacity, circle and rectangle overlap, comparison, random values and time
 * formatting, all sharing one System.Random.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public static class Utils
{
	static System.Random random = new System.Random();

	// alpha of every graphic under root
	public static void setOpacity(float alpha, Transform root)
	{
		Graphic g = root.GetComponent<Graphic>();
		if (g != null)
		{
			Color c = g.color;
			g.color = new Color(c.r, c.g, c.b, alpha);
		}
		// Recursion visits every descendant, whether or not the root itself has a Graphic, and
		// keeps each graphic's RGB.
		for (int i = 0; i < root.childCount; i++)
		{
			setOpacity(alpha, root.GetChild(i));
		}
	}

	public static bool circleIntersectRectangle(float xMin, float yMin, float xMax, float yMax, float cx, float cy, float r)
	{
		// The clamped point is the rectangle's closest point to the centre, and the circle touches
		// the rectangle when that point is within r. Example: rect 0..10, centre (13,4), r 3 gives
		// nearest (10,4) and 9 <= 9, so true.
		float nearestX = Mathf.Clamp(cx, xMin, xMax);
		float nearestY = Mathf.Clamp(cy, yMin, yMax);
		float dx = cx - nearestX;
		float dy = cy - nearestY;
		return dx * dx + dy * dy <= r * r;
	}

	public static T Min<T>(T a, T b) where T : IComparable<T>
	{
		return a.CompareTo(b) <= 0 ? a : b;
	}

	// min inclusive, max exclusive
	public static int RandomValue(int min, int max)
	{
		// An empty or inverted range returns min, so Random.Next is only called with max above
		// min.
		return max <= min ? min : random.Next(min, max);
	}

	public static string secondsToHMS(double s)
	{
		// Negative input clamps to 0 and fractions truncate, so 3725.9 gives 01:02:05.
		int sec = (int)Math.Max(0, s);
		return string.Format("{0:00}:{1:00}:{2:00}", sec / 3600, sec / 60 % 60, sec % 60);
	}

	public static string secondsToMS(double s)
	{
		int sec = (int)Math.Max(0, s);
		return string.Format("{0:00}:{1:00}", sec / 60, sec % 60);
	}

	public static string getRandomStr(int len)
	{
		const string chars = "abcdefghijklmnopqrstuvwxyz0123456789";
		string s = string.Empty;
		for (int i = 0; i < len; i++)
		{
			s += chars[random.Next(chars.Length)];
		}
		return s;
	}
}
