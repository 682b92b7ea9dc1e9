/*
 * Sweeps a shine image up across a bar. With useController false it cycles on its own: it stays
 * hidden for a random wait between minInterval and maxInterval, then sweeps for maskHeight /
 * shineSpeed seconds. With useController true, sweeps start only from FireBarShine. When
 * hideWhenInactive is set and the parent Button is not interactable, the shine is reset and
 * hidden.
 */
using UnityEngine;
using UnityEngine.UI;

//进度条闪光
public class BarShine : MonoBehaviour 
{
	public float shineSpeed = 1000;
	
	public Vector3 shineDir = Vector3.zero;
	
	public float minInterval = 10;
	float shineInterval = 2;
	
	public float maxInterval = 60;
	
	public GameObject shineObj;
	bool isVisible;
	float shineTimer;
	
	float maskHeight;
	
	public bool hideWhenInactive;
	Button parentButton;
	
	public bool useController = true;
	
	void Start () 
	{
		this.parentButton = base.transform.parent.gameObject.GetComponent<Button>(); //父母的按钮
		// Travel distance is the bar height plus four shine heights. For example, a 40-high bar
		// and a 10-high shine give 80, so at speed 1000 a sweep lasts 0.08 seconds.
		this.maskHeight = base.GetComponent<RectTransform>().rect.height + shineObj.GetComponent<RectTransform>().rect.height * 4; //遮罩的高度
		this.shineInterval = GetRandomInterval();
	}
	
	float GetRandomInterval() //获得随机的时间
	{
		return UnityEngine.Random.Range(minInterval, maxInterval);
	}
	
	public void FireBarShine() //触发闪光
	{
		this.isVisible = true;
		this.shineTimer = 0; //时间为0
		this.shineObj.SetActive(true);
		this.shineInterval = this.maskHeight / this.shineSpeed; //闪光相距一个遮罩的高度
		this.shineObj.GetComponent<RectTransform>().localPosition = new Vector3(0, this.maskHeight * -0.5f, 0);
	}
	
	void Update () 
	{
		if(this.hideWhenInactive==false || this.parentButton==null || this.parentButton.interactable == true) //不隐藏,或者父按钮为空,或者可交互
		{
			this.shineTimer += Time.deltaTime; //更新计时器
			
			if(this.useController==false && this.shineTimer > this.shineInterval) //这里不使用控制器,并且,计时器大于闪光间隔
			{
				if(isVisible)
				{
					this.shineObj.SetActive(false);
					this.shineInterval = GetRandomInterval(); //设置为随机时间,之后使用间隔的判断
				}
				else
				{
					this.shineObj.SetActive(true);
					this.shineInterval = this.maskHeight / this.shineSpeed;
					this.shineObj.GetComponent<RectTransform>().localPosition = new Vector3(0, this.maskHeight * -1.0f, 0); //底部到顶部
				}
			
				this.shineTimer = 0;
			
			
				this.isVisible = !this.isVisible;
			}
			else //高亮闪光
			{
				if(this.isVisible) //高亮闪光
				{
					// Mathf.Lerp clamps its fraction, so once shineTimer passes shineInterval the
					// shine stays at +maskHeight.
					Vector3 lePos = new Vector3(0, Mathf.Lerp(this.maskHeight * -1.0f, this.maskHeight * 1.0f, this.shineTimer / this.shineInterval), 0); //渐变效果
					this.shineObj.GetComponent<RectTransform>().localPosition = lePos; //从底到顶
				}
			}
		}
		else
		{	//重置闪光
			this.shineTimer = 0;
			this.isVisible = false;
			this.shineObj.SetActive(false);
		}
	}
}
