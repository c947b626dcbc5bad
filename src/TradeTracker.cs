/*
 * Draws a band at a trade's entry price, centred across the chart. TimeSeries creates it when a
 * trade opens or closes. Each frame it grows from zero size toward full width and follows
 * TimeSeries' current price scale.
 */
using UnityEngine;

public class TradeTracker : MonoBehaviour {

	public Vector3 startPoint,currPoint;
	public bool isLong;
	public Material leYellow;
	Material plGreen,plRed;
	TimeSeries ts;
	int numPts;
	Renderer r;
	

	public void init(Vector3 sp, bool direction_is_long, Material pl_green,Material pl_red,int nnumPts,TimeSeries theTs)
	{
		numPts=nnumPts;
		ts=theTs;
		startPoint=sp;
		currPoint=sp+Vector3.forward;
		transform.position=sp;
		isLong=direction_is_long;
		r=GetComponent<Renderer>();
		plGreen=pl_green;
		plRed=pl_red;
		transform.position=new Vector3(0.5f*numPts,sp.y*ts.pscale,0.4f);
		
		transform.localScale=Vector3.zero;

		r.material=leYellow;

	}

	void Update()
	{
		transform.position=new Vector3(0.5f*numPts,startPoint.y*ts.pscale,0.4f);
		
		transform.localScale=Vector3.Lerp(transform.localScale,new Vector3(2f*numPts,0.5f,5f),3f*Time.deltaTime);
	}

}
