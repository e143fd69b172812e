/*
 * Angle and intersection helpers. LineIntersection tests segments in the XZ plane and
 * LineIntersectionDelta in the XY plane, both by cross products. RectIntersection turns a Rect
 * into XZ edges that PolygonIntersection scans for the hit nearest the start point.
 * CircleIntersection solves a quadratic in XY.
 */
using UnityEngine;
using System.Collections.Generic;

public static class UtilsMath
{
	public const float kRAD90 = 90 * Mathf.Deg2Rad;
	public const float kRAD180 = 180 * Mathf.Deg2Rad;
	
	public static float WrapAngle(float angle)
	{
		// C# % keeps the sign of the dividend, so -30 stays -30 and then adding 360 gives 330; 725
		// becomes 5.
		angle %= 360.0f;
		if(angle < 0.0f) angle += 360.0f;
		return angle;
	}
	
	public static float GetAngleDistance(float angle, float targetAngle)
	{
		var wrappedTargetAngle = WrapAngle(targetAngle);
		var worldAngle = WrapAngle(angle);
		// Measures going upward only, giving a result from 0 up to below 360: angle 350 with
		// target 10 gives 370 − 350 = 20, while angle 10 with target 350 gives 340.
		wrappedTargetAngle = wrappedTargetAngle < worldAngle ? wrappedTargetAngle + 360.0f : wrappedTargetAngle;
		return wrappedTargetAngle - worldAngle;
	}
	
	public static float GetScalarBetween(float value, float min, float max)
	{
		// Inverse lerp without clamping: 5 between 0 and 10 gives 0.5, and values outside the
		// range give results below 0 or above 1.
		return (value - min)/(max-min);
	}

	public static bool LineIntersection(Vector3 a1, Vector3 a2, Vector3 b1, Vector3 b2, out Vector3 intersection)
	{
		intersection = b2;
		Vector3 da = a2-a1;
		Vector3 db = b2-b1;
		// dp is the 2D cross product of the two directions; zero means parallel or degenerate
		// segments, which count as a miss and leave intersection at b2.
		float dp = (da.x * db.z - da.z * db.x);
	    if (dp == 0)
	        return false;

		Vector3 dap = b1-a1;
	    // s is the fraction along a and t the fraction along b. Example: a from (0,0,0) to (2,0,2)
	    // and b from (0,0,2) to (2,0,0) give dp −8, s = t = 0.5, and a hit at (1,0,1).
	    float s = (dap.x * db.z - dap.z * db.x) / dp;
	    if((s < 0) || (s > 1))
	        return false;

	    float t = (dap.x * da.z - dap.z * da.x) / dp;
	    if ((t < 0) || (t > 1))
	        return false;

		intersection = a1 + s * da;
	    return true;
	}
	
	public static bool LineIntersectionDelta(Vector3 a1, Vector3 a2, Vector3 b1, Vector3 b2, out float delta)
	{
		delta = -1;
		Vector3 da = a2-a1;
		Vector3 db = b2-b1;
		float dp = (da.x * db.y - da.y * db.x);
	    if (dp == 0)
	        return false;

		Vector3 dap = b1-a1;
	    float s = (dap.x * db.y - dap.y * db.x) / dp;
	    if((s < 0) || (s > 1))
	        return false;

	    float t = (dap.x * da.y - dap.y * da.x) / dp;
	    if ((t < 0) || (t > 1))
	        return false;

		// Gives only the fraction along a; delta stays −1 on a miss.
		delta = s;
	    return true;
	}
	
	public static bool RectIntersection(Vector3 A, Vector3 B, Rect rect, ref Vector3 hitPoint)
	{
		List<Vector3> lines = new List<Vector3>();
		// Each edge is two consecutive entries, with rect x mapped to x and rect y to z, matching
		// LineIntersection's XZ plane.
		lines.Add(new Vector3(rect.min.x, 0, rect.min.y));
		lines.Add(new Vector3(rect.max.x, 0, rect.min.y));
		
		lines.Add(new Vector3(rect.max.x, 0, rect.min.y));
		lines.Add(new Vector3(rect.max.x, 0, rect.max.y));
		
		lines.Add(new Vector3(rect.max.x, 0, rect.max.y));
		lines.Add(new Vector3(rect.min.x, 0, rect.max.y));
		
		lines.Add(new Vector3(rect.min.x, 0, rect.max.y));
		lines.Add(new Vector3(rect.min.x, 0, rect.min.y));
		
		return PolygonIntersection(A, B, lines, ref hitPoint);
	}
	
    public static bool CircleIntersection(Vector3 A, Vector3 B, Vector3 C, float radius, ref Vector3 hitPoint)
    {
		// With P = A + u(B − A), a, b and c are the coefficients of |P − C|² = r², using x and y
		// only.
		float a = (B.x - A.x) * (B.x - A.x) + (B.y - A.y) * (B.y - A.y);
        float b = 2 * ((B.x - A.x) * (A.x - C.x) + (B.y - A.y) * (A.y - C.y));
        float c = C.x * C.x + C.y * C.y;
        c += A.x * A.x + A.y * A.y;
        c -= 2 * (C.x * A.x + C.y * A.y);
        c -= radius * radius;
        float d = b * b - 4 * a * c;
        // A tangent touch, where d is 0, counts as a miss.
        if (d <= 0)
            return false;
        float f = Mathf.Sqrt(d);
        float u1 = (-b + f) / (2 * a);
        float u2 = (-b - f) / (2 * a);
        if ((u1 < 0 || u1 > 1) && (u2 < 0 || u2 > 1))
            return false;

        // When a > 0, u2 is the smaller root, the point nearer A; if only u1 is on the segment (A
        // inside the circle), the exit point is used.
        if(0 <= u2 && u2 <= 1)
            hitPoint = Vector3.Lerp(A, B, u2);
        else if(0 <= u1 && u1 <= 1)
			hitPoint = Vector3.Lerp(A, B, u1);
        return true;
    }
    
    public static bool PolygonIntersection(Vector3 A, Vector3 B, List<Vector3> polygon, ref Vector3 intersectionPoint)
    {
    	bool intersection = false;
    	float dist = float.MaxValue;
    	// If no edge is hit, the result is B.
    	intersectionPoint = B;
    	
    	// Entries are read in pairs, one pair per edge, so the list needs an even count.
    	for (int i = 0, j = polygon.Count ; i < j; i += 2) 
		{
			Vector3 vA = polygon[i];
			Vector3 vB = polygon[i + 1];
			Vector3 result = new Vector3(0f, 0f, 0f);
			
			if (LineIntersection(A, B, vA, vB, out result))
			{
				intersection = true;
				float distance = Vector3.Distance(result, A);
				
				if(distance < dist)
				{
					intersectionPoint = result;
					dist = distance;
				}
			}
		}
		
		return intersection;
    }
}
