/*
 * Drives the animated transitions of a Unity menu scene that shows one large planet per level pack
 * and moves between packs, the arcade planet, and the game view. Each transition sets `animating`,
 * which blocks new calls through a timed `Invoke` for `PlanetTransition_Duration`. During that
 * time, `LerpColor` blends the sky, the light, the 2D planet colours and the cloud speed, and
 * `MoveSquares` carries `SquareRoot` from the outgoing planet to the incoming one.
 * `current_planet`, `current_2dpool` and `UIManager.I.current_pack` together decide which planet,
 * colour pool, music and labels are active. The UFO sequence runs from `HomeToGame` to
 * `DisableAnimators`, with `SkipAnim` jumping every animator to its end.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class AnimationManager : MonoBehaviour
{
    /// <summary>
    /// Cached instance behind `I`; filled on first access by searching the scene, and searched
    /// again while it is still null.
    /// </summary>
    private static AnimationManager _I;
    public static AnimationManager I
    {
        get
        {
            if (_I == null)
            {
                _I = FindObjectOfType<AnimationManager>();
            }
            return _I;
        }
    }

    /// <summary>
    /// Length of one planet transition in seconds; it times the animation lock, the colour blend
    /// and both halves of the square move.
    /// </summary>
    public float PlanetTransition_Duration;
    public LerpObject mainCam;
    public PlanetPack[] planets3D;
    public PlanetPack swampPlanet;
    public PlanetPack mysteriousPlanet;
    public MeshRenderer Sky;
    public MeshRenderer Clouds;
    public Light SkyLight;
    public Text chapter;
    public Text packname;
    [Header("2D Planets")]
    public LerpObject[] planets2D;
    /// <summary>
    /// Indexed by `current_2dpool`; each entry's `_color` is the blend target for the 2D planets
    /// and `ApplyPool` sets them up.
    /// </summary>
    public Planet2DPool[] pool2D;
    [Header("Positions")]
    public Vector3 left;
    public Vector3 l_rotation;
    public Vector3 right;
    public Vector3 r_rotation;
    [Header("Animators")]
    public Animator BubbleBlast;
    public Animator UFO;
    public Animator UFOLight;
    public Animator CamAnim;
    public Transform SquareRoot;
    public AnimationCurve PlanetIn;
    public AnimationCurve PlanetOut;
    public AnimationCurve CloudSpeedU;
    public AnimationCurve CloudSpeedV;
    public GameObject skip;

    /// <summary>
    /// Backing field for `can_blink`; while true, and while on planet index 0, `Update` fires
    /// random "Hide" triggers.
    /// </summary>
    bool cb;
    bool can_blink { get { return cb; } set { cb = value; } }

    /// <summary>
    /// Seconds accumulated since the last blink, compared against `next_blink`.
    /// </summary>
    float factor_blink = 0;
    float next_blink = 0;

#pragma warning disable UNT0008
    /// <summary>
    /// Escape or a left click skips the UFO sequence, but only while `UFOLight` is enabled, which
    /// is the case between `HomeToGame`/`LaunchNextAnim` and `SkipAnim`/`DisableAnimators`.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (UFOLight.enabled)
            {
                SkipAnim();
            }
        }
        if (Input.GetMouseButtonDown(0))
        {
            if (UFOLight.enabled)
            {
                SkipAnim();
            }
        }

        // `current_planet` is kept in `0..Length-1`, so this test is true only on index 0. Each
        // time the accumulated time passes `next_blink`, the timer resets and the next gap is
        // drawn from 10–25 s.
        if ((current_planet % planets3D.Length == 0) && can_blink)
        {
            factor_blink += Time.deltaTime;
            if (factor_blink > next_blink)
            {
                factor_blink = 0;
                planets3D[current_planet].anim.SetTrigger("Hide");
                next_blink = Random.Range(10f, 25f);
            }
        }
    }
#pragma warning restore UNT0008
    /// <summary>
    /// Transition lock. Setting it true schedules `SetAnim` by name after
    /// `PlanetTransition_Duration`, and `SetAnim` clears it, so renaming `SetAnim` breaks the
    /// unlock. Setting it false does not cancel an already scheduled `Invoke`.
    /// </summary>
    bool _a;
    public bool animating
    {
        get
        {
            return _a;
        }
        set
        {
            _a = value;
            if (_a)
            {
                Invoke("SetAnim", PlanetTransition_Duration);
            }
        }
    }

    public void AskForSettingLevel()
    {
        planets3D[current_planet].SetLevels();
    }
    public void AskForDisablingUI()
    {
        planets3D[current_planet].DisableUI();
    }

    int current_planet = 0;
    int previous_2dpool;
    int current_2dpool;
    /// <summary>
    /// Slides the current planet out to the left and the next index in from the right. If
    /// `UIManager.I.current_pack` is locked, `mysteriousPlanet` comes in instead. `animator` is
    /// forwarded to `LerpColor` and decides whether the incoming planet's animator is enabled at
    /// the end.
    /// </summary>
    public void NextPlanet(bool isHidden, bool animator = true)
    {
        if (animating)
        {
            return;
        }
        animating = true;

        // Index of the outgoing planet, kept because `current_planet` advances below and the
        // colour lookups still need it.
        int tmp = current_planet;

        planets3D[current_planet].lerp.Move(left, Quaternion.Euler(l_rotation), true, PlanetOut);
        planets3D[current_planet].DisableParticles();
        planets3D[current_planet].planetAnim.enabled = false;
        planets3D[current_planet].DisableUI();
        // Music is only stopped for an unlocked pack. In the locked case, `StopMusic` also targets
        // the previous index.
        if (Globals.I.unlocked_packed[UIManager.I.current_pack])
        {
            planets3D[current_planet].DisableMusic();
        }
        

        // Wraps at the end of `planets3D`, e.g. with 4 planets index 3 becomes 0.
        current_planet = (current_planet + 1) % planets3D.Length;

        PlanetPack next = Globals.I.unlocked_packed[UIManager.I.current_pack] ? planets3D[current_planet] : mysteriousPlanet;

        next.gameObject.SetActive(true);
        next.transform.position = right;
        next.transform.rotation = Quaternion.Euler(r_rotation);
        next.lerp.Move(Vector3.zero, Quaternion.identity, false, PlanetIn);
        next.SetLevels();

        previous_2dpool = current_2dpool;
        // The 2D pool advances with its own wrap over `planets2D.Length`, independently of the 3D
        // index.
        current_2dpool = (current_2dpool + 1) % planets2D.Length;
        pool2D[current_2dpool].ApplyPool(planets2D);

        // For the mysterious planet, the target is the outgoing planet's colours for `current_pack
        // - 1`, the same values used as the start in `LerpColor`. The tints are then equal, so
        // `LerpColor` keeps the sky as it is and only waits out the duration.
        SkyColor target = next == mysteriousPlanet ? planets3D[tmp].GetSkyColor(UIManager.I.current_pack - 1) : planets3D[current_planet].GetSkyColor(UIManager.I.current_pack);
        Color targetLight =  next == mysteriousPlanet ? planets3D[tmp].GetLightColor(UIManager.I.current_pack - 1) : planets3D[current_planet].GetLightColor(UIManager.I.current_pack);

        StartCoroutine(LerpColor(planets3D[tmp].GetSkyColor(UIManager.I.current_pack - 1), target, planets3D[tmp].GetLightColor(UIManager.I.current_pack - 1), targetLight, true, animator));
        StartCoroutine(MoveSquares(planets3D[tmp].transform, next.transform));

        // The chapter label is 1-based: pack index 2 replaces "%1s" with "3".
        chapter.text = TextManager.translate["res_chapter"].Replace("%1s", (UIManager.I.current_pack + 1).ToString());
        packname.text = next == mysteriousPlanet ? "???" : TextManager.translate[planets3D[current_planet].packName];
    }

    /// <summary>
    /// Reverse of `NextPlanet`: the shown planet leaves to the right and the previous index arrives
    /// from the left. The cloud blend runs with `right` false, so cloud speeds are negated during
    /// the move.
    /// </summary>
    public void PreviousPlanet()
    {
        if (animating)
        {
            return;
        }
        animating = true;

        int tmp = current_planet;

        // The outgoing object is decided by the lock state of `current_pack + 1`. The real planet
        // is used if that pack is unlocked, otherwise the mysterious planet currently on screen.
        PlanetPack next = Globals.I.unlocked_packed[UIManager.I.current_pack + 1] ? planets3D[current_planet] : mysteriousPlanet;

        next.lerp.Move(right, Quaternion.Euler(r_rotation), true, PlanetOut);
        next.DisableUI();
        next.DisableParticles();
        next.planetAnim.enabled = false;
        next.DisableMusic();

        current_planet -= 1;
        // Manual wrap below zero: 0 becomes `planets3D.Length - 1`.
        if (current_planet == -1)
        {
            current_planet = planets3D.Length - 1;
        }

        planets3D[current_planet].transform.position = left;
        planets3D[current_planet].transform.rotation = Quaternion.Euler(l_rotation);
        planets3D[current_planet].gameObject.SetActive(true);
        planets3D[current_planet].lerp.Move(Vector3.zero, Quaternion.identity, false, PlanetIn);
        planets3D[current_planet].SetLevels();

        previous_2dpool = current_2dpool;
        // The 2D pool index is set to the planet index rather than stepped back, so the two
        // indices line up after a backward move.
        current_2dpool = current_planet;
        pool2D[current_2dpool].ApplyPool(planets2D);

        // When leaving the mysterious planet, the start colours are the arriving planet's own
        // colours for `current_pack - 1`.
        SkyColor target = next == mysteriousPlanet ? planets3D[current_planet].GetSkyColor(UIManager.I.current_pack - 1) : planets3D[tmp].GetSkyColor(UIManager.I.current_pack);
        Color targetLight = next == mysteriousPlanet ? planets3D[current_planet].GetLightColor(UIManager.I.current_pack - 1) : planets3D[tmp].GetLightColor(UIManager.I.current_pack);

        StartCoroutine(LerpColor(target,
                planets3D[current_planet].GetSkyColor(UIManager.I.current_pack),
                targetLight,
                planets3D[current_planet].GetLightColor(UIManager.I.current_pack),
                false));
        StartCoroutine(MoveSquares(next.transform, planets3D[current_planet].transform));

        chapter.text = TextManager.translate["res_chapter"].Replace("%1s", (UIManager.I.current_pack + 1).ToString());
        packname.text = TextManager.translate[planets3D[current_planet].packName];
    }

    /// <summary>
    /// Switches to classic mode and shows the planet for `UIManager.I.current_pack`. That planet is
    /// `current_pack % planets3D.Length`, e.g. pack 5 with 4 planets uses index 1.
    /// </summary>
    public void GoToCurrentPack()
    {
        Globals.I.mode = Enums.Mode.CLASSIC;
        // The matching planet is already in place, so there is no slide and no lock. Only the
        // labels, left arrow, pool index and sky are updated.
        if (UIManager.I.current_pack % planets3D.Length == current_planet)
        {
            chapter.text = TextManager.translate["res_chapter"].Replace("%1s", (UIManager.I.current_pack + 1).ToString());
            packname.text = Globals.I.unlocked_packed[UIManager.I.current_pack] ? TextManager.translate[planets3D[current_planet].packName] : "???";
            UIManager.I.leftArrow.SetActive(UIManager.I.current_pack > 0);
            int tmp = current_planet;
            current_2dpool = UIManager.I.current_pack % planets2D.Length;
            current_planet = UIManager.I.current_pack % planets3D.Length;

            // The start colours use the planet index `tmp` as the pack argument, unlike the other
            // call sites, which pass a pack number.
            StartCoroutine(LerpColor(planets3D[tmp].GetSkyColor(tmp),
                planets3D[current_planet].GetSkyColor(UIManager.I.current_pack),
                planets3D[tmp].GetLightColor(tmp),
                planets3D[current_planet].GetLightColor(UIManager.I.current_pack),
                true));
            return;
        }
        animating = true;

        // The outgoing planet is always index 0 in this branch, whatever `current_planet` was.
        int prev = 0;

        planets3D[prev].lerp.Move(left, Quaternion.Euler(l_rotation), true, PlanetOut);
        planets3D[prev].DisableParticles();
        planets3D[prev].planetAnim.enabled = false;
        planets3D[prev].DisableUI();
        planets3D[prev].DisableMusic();

        current_planet = UIManager.I.current_pack % planets3D.Length;

        planets3D[current_planet].transform.position = right;
        planets3D[current_planet].transform.rotation = Quaternion.Euler(r_rotation);
        planets3D[current_planet].lerp.Move(Vector3.zero, Quaternion.identity, false, PlanetIn);
        planets3D[current_planet].gameObject.SetActive(true);
        planets3D[current_planet].SetLevels();

        // The colour blend starts from pool 0 because index 0 is the planet assumed to be leaving.
        previous_2dpool = 0;
        current_2dpool = UIManager.I.current_pack % planets2D.Length;
        pool2D[current_2dpool].ApplyPool(planets2D);

        StartCoroutine(LerpColor(planets3D[prev].GetSkyColor(UIManager.I.current_pack - 1),
                planets3D[current_planet].GetSkyColor(UIManager.I.current_pack),
                planets3D[prev].GetLightColor(UIManager.I.current_pack - 1),
                planets3D[current_planet].GetLightColor(UIManager.I.current_pack),
                true));
        StartCoroutine(MoveSquares(planets3D[prev].transform, planets3D[current_planet].transform));

        chapter.text = TextManager.translate["res_chapter"].Replace("%1s", (UIManager.I.current_pack + 1).ToString());
        packname.text = TextManager.translate[planets3D[current_planet].packName];
        UIManager.I.leftArrow.SetActive(UIManager.I.current_pack > 0);
    }

    /// <summary>
    /// Starts the UFO intro from the home view: it locks, freezes the planet, plays the jingle at a
    /// quarter volume, and enables the UFO, its light and the camera animator. With `skipAnims`
    /// set, it jumps straight to the end through `SkipAnim`.
    /// </summary>
    public void HomeToGame()
    {
        if (animating)
        {
            return;
        } 
        animating = true;

        planets3D[current_planet].planetAnim.enabled = false;
        planets3D[current_planet].DisableUI();
        planets3D[current_planet].transform.position = Vector3.zero;
        SoundEventManager.I.findcfg(AudioCollection.I.jingle_ufo).globalMulVolume = 0.25f;
        SoundEventManager.I.Play(AudioCollection.I.jingle_ufo, 0);
        UFO.gameObject.SetActive(true);
        UFO.gameObject.transform.localPosition = new Vector3(0, 413, 355);
        UFOLight.gameObject.SetActive(true);
        UFO.enabled = true;
        UFOLight.enabled = true;
        CamAnim.enabled = true;
        // Planet music is only stopped when the intro actually plays. When skipping, `SkipAnim`
        // calls `StartMusic` right away.
        if (!Globals.I.skipAnims.val)
        {
            planets3D[current_planet].DisableMusic();
        }
        // The ad sprite is looked up by the object name "AdSprite" in the scene.
        UIManager.I.HidePub(GameObject.Find("AdSprite"));
        skip.SetActive(true);
        if (Globals.I.skipAnims.val)
        {
            SkipAnim();
        }
    }

    /// <summary>
    /// Returns from the game to the home view. The planet's "Out" trigger is fired, its idle
    /// animator is re-enabled, and the camera moves back to the home pose used elsewhere in this
    /// class.
    /// </summary>
    public void GameToHome()
    {
        if (animating)
        {
            return;
        }
        animating = true;

        TriggerGetOut();

        planets3D[current_planet].planetAnim.enabled = true;

        mainCam.Move(new Vector3(0, 280 , 588.300f), Quaternion.Euler(new Vector3(16.700f, 180, 0)), 60f);
    }

    /// <summary>
    /// Swaps the pack planet for the swamp planet and moves the camera to the gameplay pose. Unlike
    /// the other transitions it does not check `animating`, so it runs even during another
    /// transition.
    /// </summary>
    public void HomeToArcade()
    {
        animating = true;

        planets3D[current_planet].lerp.Move(left, Quaternion.Euler(l_rotation), true, PlanetOut);
        planets3D[current_planet].DisableParticles();
        planets3D[current_planet].DisableUI();
        planets3D[current_planet].planetAnim.enabled = false;

        swampPlanet.transform.position = right;
        swampPlanet.transform.rotation = Quaternion.Euler(r_rotation);
        swampPlanet.gameObject.SetActive(true);
        swampPlanet.lerp.Move(Vector3.zero, Quaternion.identity, false, PlanetIn);
        StartCoroutine(swampPlanet.EnableMusic(0));

        previous_2dpool = current_2dpool;
        // Pool 3 is the fixed colour pool used for the arcade planet.
        current_2dpool = 3;
        pool2D[current_2dpool].ApplyPool(planets2D);

        StartCoroutine(LerpColor(planets3D[current_planet].GetSkyColor(UIManager.I.current_pack - 1),
                swampPlanet.GetSkyColor(0),
                planets3D[current_planet].GetLightColor(UIManager.I.current_pack - 1),
                swampPlanet.GetLightColor(0),
                true));
        StartCoroutine(MoveSquaresArcade(planets3D[current_planet].transform, swampPlanet.transform));

        mainCam.Move(new Vector3(0, 119, 377), Quaternion.Euler(new Vector3(10.300f, 180, 0)), 60f);
        UIManager.I.StopMusic();

        UFO.gameObject.SetActive(true);
        UFOLight.gameObject.SetActive(true);
        UFOLight.gameObject.transform.localPosition = new Vector3(0, 465, 520.900f);
    }

    /// <summary>
    /// Leaves arcade by bringing back planet 0 and resetting the pack to 0. It sets no lock, so
    /// calls made meanwhile are not blocked.
    /// </summary>
    public void ArcadeToHome()
    {
        UFO.gameObject.SetActive(false);
        swampPlanet.lerp.Move(right, Quaternion.Euler(r_rotation), true, PlanetOut);
        swampPlanet.DisableParticles();
        current_planet = 0;
        // Planet 0's music is stopped here and not restarted; `UIManager.I.StartMusic` below
        // handles music for the home view.
        planets3D[0].DisableMusic();

        planets3D[0].gameObject.SetActive(true);
        planets3D[0].transform.position = left;
        planets3D[0].transform.rotation = Quaternion.Euler(l_rotation);
        planets3D[0].lerp.Move(Vector3.zero, Quaternion.identity, false, PlanetIn);
        swampPlanet.DisableMusic();

        current_2dpool = 0;
        pool2D[current_2dpool].ApplyPool(planets2D);

        StartCoroutine(LerpColor(swampPlanet.GetSkyColor(0),
                planets3D[current_planet].GetSkyColor(0),
                swampPlanet.GetLightColor(0),
                planets3D[current_planet].GetLightColor(0),
                true));
        StartCoroutine(MoveSquaresArcade(swampPlanet.transform, planets3D[0].transform));

        // The pack is reset before the labels are written, so they always show chapter 1 and
        // planet 0's pack name.
        UIManager.I.current_pack = 0;
        chapter.text = TextManager.translate["res_chapter"].Replace("%1s", (UIManager.I.current_pack + 1).ToString());
        packname.text = TextManager.translate[planets3D[0].packName];

        mainCam.Move(new Vector3(0, 280, 588.300f), Quaternion.Euler(new Vector3(16.700f, 180, 0)), 60f);
        UIManager.I.StartMusic();

        UFO.gameObject.SetActive(false);
        UFOLight.gameObject.SetActive(false);
    }

    /// <summary>
    /// Rebuilds the current planet's levels and hides its UI, without any movement.
    /// </summary>
    public void ResetPlanet()
    {
        planets3D[current_planet].SetLevels();
        planets3D[current_planet].DisableUI();
    }

    public void BuyPack()
    {
        planets3D[current_planet].BuyPack();
    }

    public void UpdateLabels()
    {
        chapter.text = TextManager.translate["res_chapter"].Replace("%1s", (UIManager.I.current_pack + 1).ToString());
        packname.text = TextManager.translate[planets3D[current_planet].packName];
    }

    /// <summary>
    /// Hands `SquareRoot` from one planet to the other over one transition. It first rides the
    /// outgoing planet while keeping its world position. At the halfway point it is re-parented to
    /// the incoming planet with the same local offset, so it sits at the same spot relative to that
    /// planet. At the end it returns to "GameRoot" at its original world position.
    /// </summary>
    IEnumerator MoveSquares(Transform from, Transform to)
    {
        Vector3 wpos = SquareRoot.position;
        SquareRoot.SetParent(from);
        // Offset in the outgoing planet's space, read after `SetParent` kept the world position;
        // it is reused under the incoming planet.
        Vector3 lpos = SquareRoot.localPosition;
        SquareRoot.transform.localRotation = Quaternion.identity;
        yield return new WaitForSeconds(PlanetTransition_Duration / 2);
        SquareRoot.SetParent(to);
        SquareRoot.localPosition = lpos;
        SquareRoot.transform.localRotation = Quaternion.identity;
        yield return new WaitForSeconds(PlanetTransition_Duration / 2);
        // "GameRoot" is found by name on each call; the restored world position is the one read
        // before the first re-parent.
        SquareRoot.SetParent(GameObject.Find("GameRoot").transform);
        SquareRoot.position = wpos;
        SquareRoot.transform.localRotation = Quaternion.identity;
    }
    /// <summary>
    /// Same handoff as `MoveSquares`, but it ends at the fixed world point (0, 1.15, 0) instead of
    /// the starting position.
    /// </summary>
    IEnumerator MoveSquaresArcade(Transform from, Transform to)
    {
        Vector3 wpos = SquareRoot.position;
        SquareRoot.SetParent(from);
        Vector3 lpos = SquareRoot.localPosition;
        SquareRoot.transform.localRotation = Quaternion.identity;
        yield return new WaitForSeconds(PlanetTransition_Duration / 2);
        SquareRoot.SetParent(to);
        SquareRoot.localPosition = lpos;
        SquareRoot.transform.localRotation = Quaternion.identity;
        yield return new WaitForSeconds(PlanetTransition_Duration / 2);
        SquareRoot.SetParent(GameObject.Find("GameRoot").transform);
        SquareRoot.position = new Vector3(0, 1.15f, 0);
        SquareRoot.transform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Blends the scene colours over `PlanetTransition_Duration` and then enables a planet animator
    /// according to `anim`. `right` sets the cloud direction during the blend.
    /// </summary>
    IEnumerator LerpColor(SkyColor from, SkyColor to, Color fromL, Color toL, bool right, bool anim = true)
    {
        // When both tints match, nothing is blended; it only waits out the transition before
        // enabling an animator.
        if (from.tint == to.tint)
        {
            yield return new WaitForSeconds(PlanetTransition_Duration);
            if (Globals.I.unlocked_packed[UIManager.I.current_pack])
            {
                planets3D[current_planet].planetAnim.enabled = anim;
            }
            else
            {
                mysteriousPlanet.planetAnim.enabled = anim;
            }
            yield break;
        }
        // `k` may go a little above 1 on the last frame; `Mathf.Lerp` and `Color.Lerp` clamp it,
        // so the colours stop exactly at their targets.
        float t = 0;
        while (t < PlanetTransition_Duration)
        {
            t += Time.deltaTime;
            float k = t / PlanetTransition_Duration;
            Sky.material.SetFloat("_percent", Mathf.Lerp(from.percent, to.percent, k));
            Sky.material.SetColor("_Color", Color.Lerp(from.tint, to.tint, k));
            SkyLight.color = Color.Lerp(fromL, toL, k);
            foreach (LerpObject p2d in planets2D)
            {
                // The 2D planets blend between the colours of the previous and the current pool,
                // so both indices must be set before this coroutine starts.
                p2d.GetComponent<MeshRenderer>().material.SetColor("_Planet_color", Color.Lerp(pool2D[previous_2dpool]._color, pool2D[current_2dpool]._color, k));
            }
            // Cloud curves are evaluated at `t` in seconds, not at the normalised `k`.
            ApplyCloudSpeed(t, right);

            yield return new WaitForEndOfFrame();
        }
        {
            // The final cloud speed is always applied in the positive direction, even after a
            // backward move.
            ApplyCloudSpeed(t, true);
            if (Globals.I.unlocked_packed[UIManager.I.current_pack])
            {
                // When the target tint is the swamp planet's tint, the mysterious planet's
                // animator is enabled instead of the current planet's.
                if (to.tint != swampPlanet.GetSkyColor(0).tint)
                {
                    planets3D[current_planet].planetAnim.enabled = anim;
                }
                else
                {
                    mysteriousPlanet.planetAnim.enabled = anim;
                }
            }
            else
            {
                mysteriousPlanet.planetAnim.enabled = anim;
            }
        }
    }

    /// <summary>
    /// Changes the cloud scroll speed without making the clouds jump. `_TimeFactor` is rebased so
    /// that `(timeSinceLevelLoad + _TimeFactor) * _Speed` stays the same. For example, at T=10,
    /// factor 0 and a speed going from 1 to 2, the new factor is 10*1/2 - 10 = -5, and (10 - 5) * 2
    /// still equals 10.
    /// </summary>
    void ApplyCloudSpeed(float t, bool right)
    {
        //SpeedU
        float oldSpeedU = Clouds.material.GetFloat("_SpeedU");
        Clouds.material.SetFloat("_SpeedU", right ? CloudSpeedU.Evaluate(t) : -CloudSpeedU.Evaluate(t));
        // The speed is read back from the material rather than taken from the curve, so the rebase
        // uses the value the material actually holds.
        float newSpeedU = Clouds.material.GetFloat("_SpeedU");
        float tfU = Clouds.material.GetFloat("_TimeFactorU");
        float tmpTimeFactorU = (Time.timeSinceLevelLoad + tfU) * oldSpeedU / newSpeedU - Time.timeSinceLevelLoad;
        Clouds.material.SetFloat("_TimeFactorU", tmpTimeFactorU);

        //SpeedV
        float oldSpeedV = Clouds.material.GetFloat("_SpeedV");
        Clouds.material.SetFloat("_SpeedV", right ? CloudSpeedV.Evaluate(t) : -CloudSpeedV.Evaluate(t));
        float newSpeedV = Clouds.material.GetFloat("_SpeedV");
        float tfV = Clouds.material.GetFloat("_TimeFactorV");
        float tmpTimeFactorV = (Time.timeSinceLevelLoad + tfV) * oldSpeedV / newSpeedV - Time.timeSinceLevelLoad;
        Clouds.material.SetFloat("_TimeFactorV", tmpTimeFactorV);
    }

    /// <summary>
    /// Called only through the string-based `Invoke` in `animating`.
    /// </summary>
    void SetAnim()
    {
        animating = false;
    }

    public void TriggerLookAtUfo()
    {
        planets3D[current_planet].anim.SetTrigger("Watch");
    }

    /// <summary>
    /// Clears blinking on indices divisible by 3 so the "Out" trigger is not interrupted by a
    /// "Hide".
    /// </summary>
    public void TriggerGetOut()
    {
        if (current_planet % 3 == 0)
        {
            can_blink = false;
        }
        planets3D[current_planet].anim.SetTrigger("Out");
    }
    /// <summary>
    /// Starts the challenge in its non-skipped form and hides the skip button half a second later,
    /// through `Invoke` by name.
    /// </summary>
    public void TriggerSquareAnim()
    {
        GameScript.StartChallenge(false);
        Invoke("DisableSkip", 0.5f);
    }
    void DisableSkip()
    {
        skip.SetActive(false);
    }

    public void UFOAway()
    {
        UFOLight.SetTrigger("GoBack");
        UFO.SetTrigger("GoBack");
    }


    /// <summary>
    /// Ends the UFO sequence by disabling and hiding its animators. On indices divisible by 3, it
    /// re-arms blinking with a shorter first gap of 5–10 s.
    /// </summary>
    public void DisableAnimators()
    {
        UFO.enabled = false;
        UFOLight.enabled = false;
        CamAnim.enabled = false;
        UFO.gameObject.SetActive(false);
        UFOLight.gameObject.SetActive(false);
        if (current_planet % 3 == 0)
        {
            can_blink = true;
            next_blink = Random.Range(5f, 10f);
        }
    }

    /// <summary>
    /// Brings the UFO back for the next challenge. The sound, the planet's "Watch" trigger, and the
    /// skip depend on `skipAnims`.
    /// </summary>
    public void LaunchNextAnim()
    {
        if (current_planet % 3 == 0)
        {
            can_blink = false;
        }
        skip.SetActive(true);
        UFO.gameObject.SetActive(true);
        UFOLight.gameObject.SetActive(true);
        UFO.enabled = true;
        UFOLight.enabled = true;
        UFOLight.SetTrigger("ComeBack");
        UFO.SetTrigger("ComeBack");
        SoundEventManager.I.findcfg(AudioCollection.I.ufo_between).globalMulVolume = 0.3f;
        if (!Globals.I.skipAnims.val)
        {
            SoundEventManager.I.Play(AudioCollection.I.ufo_between, 0);
            planets3D[current_planet].anim.SetTrigger("Watch");
        }
        if (Globals.I.skipAnims.val)
        {
            SkipAnim();
        }
    }

    /// <summary>
    /// Finishes the UFO sequence at once. It plays each relevant state at normalised time 1, so the
    /// animators sit on their last frame, and mutes the three UFO-related sounds. It then starts
    /// the challenge in its skipped form, puts the camera in its gameplay pose and starts the
    /// planet music.
    /// </summary>
    public void SkipAnim()
    {
        skip.SetActive(false);
        UFOLight.Play("Light_Depart_Challenge", 0, 1);
        UFO.Play("Soucoupe_Depart_Challenge", 0, 1);
        CamAnim.Play("Camera_Arrivee_soucoupe", 0, 1);
        CamAnim.SetTrigger("Exit");
        // The camera animator is disabled after the "Exit" trigger, so the transforms set just
        // below are not overwritten by the animation.
        CamAnim.enabled = false;
        planets3D[current_planet].anim.Play("UFOArrival", 0, 1);
        planets3D[current_planet].planetAnim.enabled = false;
        SoundEventManager.I.findcfg(AudioCollection.I.jingle_ufo).globalMulVolume = 0f;
        SoundEventManager.I.findcfg(AudioCollection.I.ufo_between).globalMulVolume = 0f;
        SoundEventManager.I.findcfg(AudioCollection.I.square_falling_light).globalMulVolume = 0f;
        FXManager.StopLight();
        DisableAnimators();
        GameScript.StartChallenge(true);
        if (Globals.I.mode == Enums.Mode.CLASSIC)
        {
            // The tutorial check runs only in classic mode, on the first `Challenge` found in the
            // scene.
            FindObjectOfType<Challenge>().CheckTuto();
        }
        mainCam.transform.localPosition = new Vector3(0, 119, 377);
        mainCam.transform.localRotation = Quaternion.Euler(new Vector3(10.300f, 180, 0));
        GameScript.I.CenterCamera();
        GameScript.I.ChangeFOV();
        StartMusic();

        if (current_planet % 3 == 0)
        {
            can_blink = true;
            next_blink = Random.Range(5f, 10f);
        }
    }
    /// <summary>
    /// Instant form of `NextPlanet` followed by `HomeToGame`. Poses and colours are written
    /// directly, with no lerps, no square move and no lock, so `HomeToGame` is not blocked by
    /// `animating`.
    /// </summary>
    public void SkipNextPlanetAnim()
    {
        mainCam.transform.position = new Vector3(0, 280, 588.300f);
        mainCam.transform.rotation = Quaternion.Euler(new Vector3(16.700f, 180, 0));
        Camera.main.fieldOfView = 60;

        int tmp = current_planet;

        planets3D[current_planet].transform.position = left;
        planets3D[current_planet].DisableParticles();
        planets3D[current_planet].planetAnim.enabled = false;
        planets3D[current_planet].DisableUI();
        if (Globals.I.unlocked_packed[UIManager.I.current_pack])
        {
            planets3D[current_planet].DisableMusic();
        }
        // The outgoing planet is deactivated here, since it does not slide off screen.
        planets3D[current_planet].gameObject.SetActive(false);


        current_planet = (current_planet + 1) % planets3D.Length;

        PlanetPack next = Globals.I.unlocked_packed[UIManager.I.current_pack] ? planets3D[current_planet] : mysteriousPlanet;
        next.gameObject.SetActive(true);
        next.transform.position = Vector3.zero;
        next.transform.rotation = Quaternion.identity;
        next.SetLevels();

        previous_2dpool = current_2dpool;
        current_2dpool = (current_2dpool + 1) % planets2D.Length;
        pool2D[current_2dpool].ApplyPool(planets2D);

        // Same target choice as `NextPlanet`, applied immediately to the sky material and the
        // light.
        SkyColor target = next == mysteriousPlanet ? planets3D[tmp].GetSkyColor(UIManager.I.current_pack - 1) : planets3D[current_planet].GetSkyColor(UIManager.I.current_pack);
        Color targetLight = next == mysteriousPlanet ? planets3D[tmp].GetLightColor(UIManager.I.current_pack - 1) : planets3D[current_planet].GetLightColor(UIManager.I.current_pack);
        Sky.material.SetFloat("_percent", target.percent);
        Sky.material.SetColor("_Color", target.tint);
        SkyLight.color = targetLight;

        chapter.text = TextManager.translate["res_chapter"].Replace("%1s", (UIManager.I.current_pack + 1).ToString());
        packname.text = next == mysteriousPlanet ? "???" : TextManager.translate[planets3D[current_planet].packName];
        FindObjectOfType<GameScript>().soundt = 0;

        HomeToGame();
    }

    /// <summary>
    /// Stops whichever music is active. A pending `dontdisablemusic` flag makes one call do nothing
    /// and clears the flag.
    /// </summary>
    public void StopMusic()
    {
        if (dontdisablemusic)
        {
            dontdisablemusic = false;
            return;
        }
        // In arcade mode, the swamp planet plays only while `LevelUI` is hidden; otherwise the
        // pack planets are used.
        if (Globals.I.mode == Enums.Mode.ARCADE && !UIManager.I.LevelUI.activeSelf)
        {
            swampPlanet.DisableMusic();
        }
        else
        {
            if (!Globals.I.unlocked_packed[UIManager.I.current_pack])
            {
                // For a locked pack the mysterious planet is shown, so the music belongs to the
                // previous index, e.g. index 0 with 4 planets gives (0+4-1)%4 = 3.
                planets3D[(current_planet + planets3D.Length - 1) % planets3D.Length].DisableMusic();
            }
            else
            {
                planets3D[current_planet].DisableMusic();
            }
        }
    }
    /// <summary>
    /// Parameterless entry point, calling `StartMusic` with no delay argument.
    /// </summary>
    public void StartMusicInspector()
    {
        StartMusic(0);
    }
    /// <summary>
    /// Chooses the music source with the same rules as `StopMusic` and starts it as a coroutine,
    /// passing `f` to `EnableMusic`.
    /// </summary>
    public void StartMusic(float f = 0)
    {
        if (Globals.I.mode == Enums.Mode.ARCADE && !UIManager.I.LevelUI.activeSelf)
        {
            StartCoroutine(swampPlanet.EnableMusic(f));
        }
        else
        {
            if (!Globals.I.unlocked_packed[UIManager.I.current_pack])
            {
                StartCoroutine(planets3D[(current_planet + planets3D.Length - 1) % planets3D.Length].EnableMusic(f));
            }
            else
            {
                StartCoroutine(planets3D[current_planet].EnableMusic(f));
            }
        }
    }
    /// <summary>
    /// Only the swamp planet's volume is changed here.
    /// </summary>
    public void SetPlanetVolume(float f)
    {
        swampPlanet.ApplyVolume(f);
    }
    /// <summary>
    /// Returns how long the active planet's clip has been playing. The swamp planet is used in
    /// arcade outside `LevelUI`; otherwise `current_planet`'s clip is used, even when the pack is
    /// locked.
    /// </summary>
    public float Getcfg()
    {
        AudioClipConfig cfg = Globals.I.mode == Enums.Mode.ARCADE && !UIManager.I.LevelUI.activeSelf ? swampPlanet.Getcfg() : planets3D[current_planet].Getcfg();
        return cfg.playedTime;
    }

    /// <summary>
    /// One-shot guard read and cleared by `StopMusic`.
    /// </summary>
    bool dontdisablemusic;
    /// <summary>
    /// If the mysterious planet is showing, it steps back one pack and sets the guard so that the
    /// next `StopMusic` call does not stop the music.
    /// </summary>
    public void CheckNeedToPrevious()
    {
        if (mysteriousPlanet.gameObject.activeSelf)
        {
            dontdisablemusic = true;
            UIManager.I.PreviousPack();
        }
    }
}
