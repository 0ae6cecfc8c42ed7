/*
 * Builds a 2D polygon collider as a band of thickness `width` around a Bezier curve, and answers
 * where a world point lies along that curve and which way the curve runs there. CreateCollider,
 * run from Awake, samples a copy of the curve every `interval` of curve time. It offsets each
 * sample to both sides along the curve normal and closes the outline. It also splits the band into
 * one four-corner NodeBox per pair of consecutive samples. Both queries pick the box whose center
 * is nearest, project the point onto that box's first edge, and record the box in currBox for the
 * debug drawing.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BezierCurveManager))]
[RequireComponent(typeof(PolygonCollider2D))]
public class BezierCurveCollider : MonoBehaviour
{
	/// <summary>
	/// One box corner with its curve angle in degrees, where the angle is the tangent direction
	/// plus 90, so it points along the curve normal.
	/// </summary>
	[SerializeField]
	public class PointGradientPair{
		public Vector2 point;
		public float gradient;
	}
	/// <summary>
	/// A quad between two consecutive samples: center is the midpoint of its axis-aligned bounds
	/// and is all the nearest-box search looks at, and index is its order along the curve, starting
	/// at 0.
	/// </summary>
	[SerializeField]
	public class NodeBox{
		public Vector2 center;
		public Vector2 extends;
		public PointGradientPair[] pairs;
		public int index;
		public float GetDistance(Bounds b){
			return Vector2.Distance(b.center,center);
		}
		public float GetDistance(Vector2 b){
			return Vector2.Distance(b,center);
		}
	}

	/// <summary>
	/// Full band thickness: the outline lies width/2 to each side of the curve.
	/// </summary>
	public float width;

	//someplaces where region is from 0 -1
	//1 / intervals = each curve box width
	public float interval;

	public bool debugTestBox;
	Transform myTrans;
	PolygonCollider2D polygonCollider;
	/// <summary>
	/// Nearest box from the latest query; only DrawBox reads it.
	/// </summary>
	NodeBox currBox;
	//give some blocks
	[HideInInspector]
	List<NodeBox> boxes = new List<NodeBox>();
	void Awake(){
		myTrans = transform;
		CreateCollider();
		polygonCollider = GetComponent<PolygonCollider2D>();
	}
	/// <summary>
	/// Draws the box.
	/// </summary>
	void DrawBox(){
		if(currBox == null) return;
		LineRenderer line = GetComponent<LineRenderer>();
		if(line == null){
			line = gameObject.AddComponent<LineRenderer>();
		}
		line.SetWidth(4,4);
		line.SetColors(Color.red,Color.red);
		// Four corners, back to the first corner, then a last segment to the center, hence six
		// vertices.
		line.SetVertexCount(6);
		for(int i =0 ; i < currBox.pairs.Length; ++i){
			line.SetPosition(i,currBox.pairs[i].point);
		}
		line.SetPosition(4,currBox.pairs[0].point);
		line.SetPosition(5,currBox.center);
	}
	void Update(){
		if(debugTestBox)
			DrawBox();
	}
	//this point must be a world position.
	public float GetLengthFactorByPoint(Vector2 point){
		// Boxes are stored in this object's local space, so the query point is converted first.
		Vector2 localPoint = myTrans.InverseTransformPoint(point);
		NodeBox target = null;
		float minDistance = float.MaxValue;
		// A strict < keeps the earlier box on a tie; with no boxes target stays null and 0 is
		// returned.
		for(int i = 0; i < boxes.Count; ++i){
			float dis = boxes[i].GetDistance(localPoint);
			if(dis < minDistance){
				minDistance = dis;
				target = boxes[i];
				if(target != currBox)
					currBox = target;
			}
		}
		if(target != null){
			Vector2 PPoint = localPoint;
			Vector2 pointA = target.pairs[0].point;
			Vector2 pointB = target.pairs[1].point;

			Vector3 v2 = pointB - pointA;
			Vector3 v1 = pointB - PPoint;

			// len is the distance from corner 1 back toward corner 0, as a fraction of that edge:
			// corners (0,0) and (10,0) with point (3,5) give v1 (7,-5), projection (7,0) and len
			// 0.7, so 1 - len is 0.3.
			Vector2 temp =  Vector3.Project(v1,v2);
			float len = temp.magnitude / v2.magnitude;
			len = Mathf.Clamp(len,0,1);
			len = 1 - len;


			// Box 2 of 10 with 0.3 gives (2 + 0.3) / 10 = 0.23.
			return (target.index + len) / boxes.Count;
		}
		return 0f;
	}
	public Vector2 GetGradientByPoint(Vector2 point){
		Vector2 localPoint = myTrans.InverseTransformPoint(point);
		NodeBox target = null;
		float minDistance = float.MaxValue;
		for(int i = 0; i < boxes.Count; ++i){
			float dis = boxes[i].GetDistance(localPoint);
			if(dis < minDistance){
				minDistance = dis;
				target = boxes[i];
				if(target != currBox)
					currBox = target;
			}
		}
		if(target != null){
			Vector2 PPoint = localPoint;
			Vector2 pointA = target.pairs[0].point;
			Vector2 pointB = target.pairs[1].point;
			
			Vector3 v2 = pointB - pointA;
			Vector3 v1 = pointB - PPoint;
			Vector2 temp =  Vector3.Project(v1,v2);
			float len = temp.magnitude / v2.magnitude;
			// Atan2 plus 90 gives -90..270 degrees; adding 360 to negatives maps them into 0..360.
			float angle1 = target.pairs[1].gradient < 0? 360 + target.pairs[1].gradient:target.pairs[1].gradient;
			float angle0 = target.pairs[0].gradient < 0? 360 + target.pairs[0].gradient:target.pairs[0].gradient;
			// Across 0/360 (heading down) the smaller angle is taken a turn up, so 359 and 1 blend
			// through 0 and not through 180.
			if(angle1 - angle0 > 180) angle0 += 360;
			else if(angle0 - angle1 > 180) angle1 += 360;

			// len 0 (at corner 1) gives angle1 alone; len 0.7 gives 0.3 * angle1 + 0.7 * angle0.
			float angle = angle1*(1 - len) + angle0 * len;



			// Subtracting 90 turns the stored normal angle back into the tangent, returned as a
			// unit vector.
			return Quaternion.Euler(0,0,angle - 90) * Vector3.right;
		}
		return Vector2.zero;
	}
		
	/// <summary>
	/// Creates the collider.
	/// </summary>
	public void CreateCollider(){
		PolygonCollider2D polygonCollider = GetComponent<PolygonCollider2D>();
		BezierCurveManager bezierMgr = GetComponent<BezierCurveManager>();
		MyBezier myBezier = bezierMgr.CopyBezier();
		polygonCollider.pathCount = 1;

		Transform trans = transform;
		List<Vector2> tempList = new List<Vector2>();
		List<float> angleList = new List<float>();
		List<Vector2> pathList = new List<Vector2>();
		//pre data
		for(float timer = 0 ; timer <= 1 ; timer += interval){
			tempList.Add(trans.InverseTransformPoint(myBezier.GetPointAtTime(timer, bezierMgr.IsFullLoop)));
			Vector2 _temp = myBezier.GetPointGradientAtTime(timer, bezierMgr.IsFullLoop);
			angleList.Add(Mathf.Atan2(_temp.y,_temp.x)*Mathf.Rad2Deg + 90);
		}

		//here need a epsilon , as 1 / interval maybe not integer... But whatever , It would just add a node at the end.. just produce a very small error .
		float addY	 = 0.999f;
		// Only when the loop stopped short of it: with interval 0.3 the samples are 0, 0.3, 0.6,
		// 0.9 and 0.999; with interval 0.25 they already end at 1, which gives four boxes.
		if((tempList.Count - 1) * interval < addY){
			tempList.Add(trans.InverseTransformPoint(myBezier.GetPointAtTime(addY, bezierMgr.IsFullLoop)));
			Vector2 _t = myBezier.GetPointGradientAtTime(addY, bezierMgr.IsFullLoop);
			angleList.Add(Mathf.Atan2(_t.y,_t.x)*Mathf.Rad2Deg + 90);
		}

		//give each node`s back and forward side node`s position
		for(int j = 0 ; j < tempList.Count; ++j){
			// Tangent pointing right gives angle 90, so (-width/2, 0) turns into (0, -width/2), a
			// point below the curve.
			Vector2 offsetP = Quaternion.Euler(0,0,angleList[j]) * new Vector2(-width/2.0f,0f);
			pathList.Add(tempList[j] + offsetP);
 		}
		boxes.Clear();
		List<Vector2> points = new List<Vector2>();
		// Each pair of consecutive samples yields one box, so there is one box fewer than there
		// are samples.
		for(int i = 0; i< pathList.Count - 1;++i){
			points.Clear();
			float minX = float.MaxValue;
			float minY = float.MaxValue;
			float maxX = float.MinValue ;
			float maxY = float.MinValue;
			Vector2 tempPoint1 = pathList[i];		
			points.Add(tempPoint1);
			if(tempPoint1.x > maxX)
				maxX = tempPoint1.x;
			if(tempPoint1.x < minX)
				minX = tempPoint1.x;
			if(tempPoint1.y > maxY)
				maxY = tempPoint1.y;
			if(tempPoint1.y < minY)
				minY = tempPoint1.y;

			Vector2 tempPoint2 = pathList[i+1];
			points.Add(tempPoint2);


			Vector2 offsetP = Quaternion.Euler(0,0,angleList[i+1]) * new Vector2(width,0f);
			if(tempPoint2.x > maxX)
				maxX = tempPoint2.x;
			if(tempPoint2.x < minX)
				minX = tempPoint2.x;
			if(tempPoint2.y > maxY)
				maxY = tempPoint2.y;
			if(tempPoint2.y < minY)
				minY = tempPoint2.y;
			
			// Corners 0 and 1 lie on the first side at samples i and i+1; corners 2 and 3 are
			// pushed a full width across to the other side.
			Vector2 tempPoint3 = tempPoint2 + offsetP;
			points.Add(tempPoint3);

			 offsetP = Quaternion.Euler(0,0,angleList[i]) * new Vector2(width,0f);
			if(tempPoint3.x > maxX)
				maxX = tempPoint3.x;
			if(tempPoint3.x < minX)
				minX = tempPoint3.x;
			if(tempPoint3.y > maxY)
				maxY = tempPoint3.y;
			if(tempPoint3.y < minY)
				minY = tempPoint3.y;
			
			Vector2 tempPoint4 = tempPoint1 + offsetP;
			points.Add(tempPoint4);
			if(tempPoint4.x > maxX)
				maxX = tempPoint4.x;
			if(tempPoint4.x < minX)
				minX = tempPoint4.x;
			if(tempPoint4.y > maxY)
				maxY = tempPoint4.y;
			if(tempPoint4.y < minY)
				minY = tempPoint4.y;
			NodeBox node = new NodeBox();
			
			node.center.x = (maxX - minX)/2 + minX;
			node.center.y = (maxY - minY)/2 + minY;
			node.pairs = new PointGradientPair[4];
			node.index = i;
			for(int j = 0; j < 4 ; ++j){
				node.pairs[j] = new PointGradientPair();
				node.pairs[j].point = points[j];
				// The queries read only pairs[0] and pairs[1].
				if(j == 0 || j == 2){
					node.pairs[j].gradient = angleList[i];
				}else{
					node.pairs[j].gradient = angleList[i+1];
				}
			}
			boxes.Add(node);
		}
	
		//and prepare for the front area...
		for(int i = tempList.Count - 1; i >= 0 ; --i){
			Vector2 offsetP = Quaternion.Euler(0,0,angleList[i]) * new Vector2(width/2.0f,0f);
			pathList.Add(tempList[i] +  offsetP);
		}
		// Repeating the first point closes the ring.
		pathList.Add(pathList[0]);
		polygonCollider.points = pathList.ToArray();
	}
}
