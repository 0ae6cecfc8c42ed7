/*
 * Title screen section. On entry it hides the player, disables scrolling, centres the camera on
 * the scroller anchor, zeroes the vignette, lowers bloom and starts the title music after a random
 * delay. The logo fades in after that same delay, input then opens, and later the prompt fades in.
 * The first key restores bloom, ramps the vignette, fades the mask to white and pushes the first
 * section behind it. Update's spectrum check sets lowVolume, which a coroutine waits on before
 * switching the mixer to the dream snapshot and stopping the music.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using PELTARO;
using UnityEngine.UI;

public class TitleSection : GameSection, IInputEventHandler{
    public string firstSectionName;
    public SpriteRenderer logo;
    public Text pressAnyKey;
    public float inputAvailableDelay = 5;
    private bool inputAvailable;
    private float oldIntensity;

    private AudioSource titleAudio;
    /// <summary>
    /// Unity's GetSpectrumData needs a power-of-two size between 64 and 8192; 64 is the smallest.
    /// </summary>
    private float[] spectrum = new float[64];
    private bool lowVolume = false;

    protected void Start()
    {
        base.Start();
        titleAudio = SoundMgr.Instance.GetAudioSource("title");
    }

    protected void Update()
    {
        base.Update();
        // Fills the buffer with channel 0's spectrum, using a Blackman-Harris window, every frame.
        titleAudio.GetSpectrumData(spectrum, 0, FFTWindow.BlackmanHarris);
        // Bins 1 through 62 are summed, skipping the first and last, but the average still divides
        // by all 64.
        var i = 1;
        float sum = 0;
        while (i < spectrum.Length - 1)
        {
            sum += spectrum[i];
            i++;
        }
        sum = sum / spectrum.Length;
        // For example, a bin sum under 0.0064 gives an average below 0.0001 and counts as quiet.
        if (sum < 0.0001)
        {
            lowVolume = true;
        }
        else
        {
            lowVolume = false;
        }
    }

    public override void OnSectionEnter(GameSection section)
    {
        bgmDelay = Random.Range(3f, 7f);
        // The logo's wait matches the music delay, so the logo starts fading in as the music
        // starts.
        inputAvailableDelay = bgmDelay;
        base.OnSectionEnter(section);
        InputMgr.Instance.RegisterInputEventHandler(this);
        GameLogicMgr.Instance.playerController.GetGO().SetActive(false);
        MultiScrollerMgr.Instance.EnableScroller(false);
        ScrollerAnchor anchor = resourceNode.GetComponentInChildren<ScrollerAnchor>();
        CameraControllerNew.Instance.transform.position = new Vector3(anchor.transform.position.x, anchor.transform.position.y, CameraControllerNew.Instance.transform.position.z);
        CameraControllerNew.Instance.EnableFollowPlayer(false);

        // The vignette stays off on the title; KeyDown ramps it from 0 to 3 over 8 s.
        CameraControllerNew.Instance.GetComponent<UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration>().intensity = 0;

        // Bloom's configured intensity is saved so KeyDown can restore it.
        oldIntensity = CameraControllerNew.Instance.GetComponent<UnityStandardAssets.ImageEffects.BloomOptimized>().intensity;
        CameraControllerNew.Instance.GetComponent<UnityStandardAssets.ImageEffects.BloomOptimized>().intensity = 0.1f;
        inputAvailable = false;
        pressAnyKey.color = new Color(pressAnyKey.color.r, pressAnyKey.color.g, pressAnyKey.color.b, 0);
        logo.color = new Color(logo.color.r, logo.color.g, logo.color.b, 0);

        var seq = DOTween.Sequence();
        // With a 5 s delay, input opens at 9 s and the prompt fades in from 14 s to 18 s.
        seq.AppendInterval(inputAvailableDelay);
        seq.Append(logo.DOFade(1, 4));
        seq.AppendCallback(()=> {
            inputAvailable = true;
        });
        seq.AppendInterval(5);
        seq.Append(DOTween.ToAlpha(() => pressAnyKey.color, x => pressAnyKey.color = x, 1, 4));

        CameraControllerNew.Instance.mask.gameObject.SetActive(true);
        CameraControllerNew.Instance.mask.enabled = true;
        // The mask starts opaque black, then fades out to reveal the title.
        CameraControllerNew.Instance.mask.color = Color.black;
        CameraControllerNew.Instance.FadeOutMask(1f, 0, () => {
        });
        SoundMgr.Instance.PlayBgm("title", 0.5f, true, bgmDelay, 0);
    }

    public override void OnSectionLeave(GameSection section)
    {
        base.OnSectionLeave(section);
        
        InputMgr.Instance.UnRegisterInputEventHandler(this);
    }

    public void KeyDown(KeyCode key)
    {
        if (!inputAvailable)
        {
            return;
        }
        // Cleared at once and never set again here, so only the first key starts the transition.
        inputAvailable = false;
        pressAnyKey.gameObject.SetActive(false);
        // A white mask makes the fade-in a fade to white; it is set back to black after the
        // following fade-out.
        CameraControllerNew.Instance.mask.color = Color.white;        
        CameraControllerNew.Instance.GetComponent<UnityStandardAssets.ImageEffects.BloomOptimized>().intensity = oldIntensity;
        var vc = CameraControllerNew.Instance.GetComponent<UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration>();
        DOTween.To(() => vc.intensity, x => vc.intensity = x, 3, 8);
        CameraControllerNew.Instance.FadeInMask(10f, 1, () => {
            // The next section is pushed while the mask covers the screen, then the mask fades out
            // to reveal it.
            var section = GameLogicMgr.Instance.GetGameSection(firstSectionName);
            GameLogicMgr.Instance.PushSection(section, false, 0, 2f);
            MultiScrollerMgr.Instance.EnableScroller(true);
            CameraControllerNew.Instance.GetComponent<UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration>().enabled = true;
            CameraControllerNew.Instance.FadeOutMask(10f, 0, () => {
                CameraControllerNew.Instance.mask.color = Color.black;
            });
        });
        // The mixer change waits for a quiet moment in the title track.
        StartCoroutine(WaitUntilVolumeLow());
    }

    private IEnumerator WaitUntilVolumeLow()
    {
        yield return new WaitUntil(() => lowVolume == true);
        float soundTime = 4f;
        // After this 4 s snapshot transition, the coroutine stops the title music, waits another 4
        // s, then returns the mixer to Normal over 2 s.
        PELTARO.SingletonMonoBehaviourClass<AudioMixerMgr>.instance.AudioMix(AudioMixerSnapshotName.Dream, soundTime);
        StartCoroutine(WaitUntilSoundEffectEnd(soundTime));
    }

    private IEnumerator WaitUntilSoundEffectEnd(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        SoundMgr.Instance.StopBgm("title", 4);
        yield return new WaitForSeconds(4);
        PELTARO.SingletonMonoBehaviourClass<AudioMixerMgr>.instance.AudioMix(AudioMixerSnapshotName.Normal, 2f);
    }

    public void KeyUp(KeyCode key)
    {
    }
}
