using UnityEngine;
using TMPro;
using System.Text; // For StringBuilder
using System.Text.RegularExpressions; // For spacing the stat names

// Shows the stored statistics as a plain list
public class StatisticsScreen : CanvasScreen
{
	[SerializeField]
	private TextMeshProUGUI mStatisticsText;


	// Called when the screen is about to be shown
	public override void OnShowScreenBefore()
	{
		UpdateText();
	}

	public void UpdateText()
	{
		StringBuilder text = new StringBuilder();
		for (int i = 0; i < (int)StatisticsManager.Stat.StatCount; i++)
		{
			StatisticsManager.Stat stat = (StatisticsManager.Stat)i;
			text.AppendFormat("{0}: {1}\n", Regex.Replace(stat.ToString(), "(\\B[A-Z0-9])", " $1"), StatisticsManager.Instance.GetStat(stat));
		}
		mStatisticsText.text = text.ToString().TrimEnd();
	}
}
