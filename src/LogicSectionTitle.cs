/*
 * Drives the title screen with a small state machine. Entering the section starts a fade-in of the
 * logo tint; once it finishes, a J key press starts a second effect that ramps the logo material's
 * _Strength value. Update advances both timers with TimeMgr's delta time.
 */
using UnityEngine;
using PELTARO;
using SmartLocalization;

public class LogicSectionTitle : LogicSection
{
	static LogicSectionTitle _instance;
	public static LogicSectionTitle Instance
	{
		get
		{
			if (_instance == null) _instance = FindObjectOfType<LogicSectionTitle>();
			return _instance;
		}
	}

	public UITexture titleLogo;

	public enum TitleState
	{
		invalid,
		animate1,
		readyToInput,
		animate2,
	}

	TitleState state = TitleState.invalid;

	Material logoMat;

	private void Awake()
	{
		logoMat = titleLogo.material;
	}

	float fadeInTimer = 0;
	public float fadeInDuration = 1;

	float fadeOutTimer = 0;
	public float fadeOutDuration = 5;

	// Use this for initialization
	void Start()
	{
		state = TitleState.invalid;
	}

	// Update is called once per frame
	void Update()
	{
		if (state == TitleState.animate1)
		{
			fadeInTimer += TimeMgr.instance.deltaTime;
			// For example, with fadeInDuration 1 and 0.25 seconds elapsed, v is 0.25, so the red
			// tint has alpha 0.25.
			float v = fadeInTimer / fadeInDuration;
			if (v > 1f)
			{
				state = TitleState.readyToInput;
			}
			else
			{
				Color c = Color.red;
				c.a = 0f;
				logoMat.SetColor("_TintColor", Color.Lerp(c, Color.red, v));
			}
		}
		else if (state == TitleState.readyToInput)
		{
			if (Input.GetKeyDown(KeyCode.J))
			{
				state = TitleState.animate2;
			}
		}
		else if (state == TitleState.animate2)
		{
			fadeOutTimer += TimeMgr.instance.deltaTime;
			// Mathf.Lerp clamps its fraction, so v goes from 0 to at most 0.5; with
			// fadeOutDuration 5 and 2.5 seconds elapsed, v is 0.25.
			float v = Mathf.Lerp(0f, 0.5f, fadeOutTimer / fadeOutDuration);
			if (v > 1f)
			{
				fadeOutTimer = 0f;
			}
			else
			{
				logoMat.SetFloat("_Strength", v);
			}
		}
	}

	public override void OnSectionEnter(LogicSection section)
	{
		state = TitleState.animate1;
	}

	public override void OnSectionLeave(LogicSection section)
	{
	}

	public override void OnSectionReset()
	{
	}
}
