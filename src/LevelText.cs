/*
 * Shows ExperienceManager's level in the attached Text when UpdateLevel is called through the
 * static instance set in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelText : MonoBehaviour
{
	public static LevelText instance;
	Text text;

	private void Awake()
	{
		instance = this;
		text = GetComponent<Text>();
	}
	public void UpdateLevel()
	{
		text.text = ExperienceManager.instance.level.ToString();
	}
 }
