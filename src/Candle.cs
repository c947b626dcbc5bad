using UnityEngine;

/// <summary>
/// Draws one bar at x = index: this object is the wick from low to high and body the box from open
/// to close, both at the chart's price scale.
/// </summary>
public class Candle : MonoBehaviour {

	public GameObject body;
	float open,high,low,close;
	int index;
	TimeSeries ts;

	public void init(float nopen,float nhigh,float nlow,float nclose,float vol,int nindex,float secIncrements,TimeSeries theTs,int trend)
	{
		open=nopen;
		high=nhigh;
		low=nlow;
		close=nclose;
		index=nindex;
		ts=theTs;

		// Coloured by the open position's trend when multi-colour bars are on; otherwise, and when
		// flat, a rising bar is white and a falling one black.
		Color c=close>=open ? Color.white : Color.black;
		if(ts.multiColorBars && trend!=0)
			c=trend>0 ? ts.plGreen : ts.plRed;
		body.GetComponent<Renderer>().material.color=c;

		Update();
	}

	void Update()
	{
		// Re-read every frame so a change of view multiplier rescales the drawn chart.
		transform.position=new Vector3(index,0.5f*(high+low)*ts.pscale,0f);
		transform.localScale=new Vector3(0.1f,(high-low)*ts.pscale,0.1f);
		body.transform.position=new Vector3(index,0.5f*(open+close)*ts.pscale,0f);
		body.transform.localScale=new Vector3(0.8f,System.Math.Abs(close-open)*ts.pscale,0.8f);
	}

}
