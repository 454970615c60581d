/*
 * Animates one flying particle in two phases: play tweens it to a random point near where it
 * starts, and the tween's completion sets _play so Update takes over, each frame closing a growing
 * fraction of the gap to _moveTo, _scaleTo and _colorTo until it is within one unit, then hands it
 * to RecycleAttackParticle. Fly is a second route that lerps straight to _moveTo while fading out,
 * then recycles the same way. Reset clears the _play, _die and IsPaused flags that gate Update,
 * and setColorByTypeInt picks the sprite, trail tint and any attached special-block icon.
 */
using System;
using System.Collections;
using UnityEngine;

public class ParticleDot : MonoBehaviour {
    public CoreGameSystem core;
    private Vector2 _scale;
    private Vector2 _move;
    private Color _color;
    public Vector2 _scaleTo;
    public Vector2 _moveTo;
    public Color _colorTo;
    public UISprite _sprite;
    /// <summary>
    /// _play is set by the scatter tween's completion, _die stops Update once the target is
    /// reached, and IsPaused holds the particle until MoveToTarget.
    /// </summary>
    public bool _play;
    public bool _die;
    public bool IsPaused;

    /// <summary>
    /// Seconds to wait after _play before moving; counted down only while playing and unpaused, and
    /// play refreshes it only when FlyParticleChain is positive.
    /// </summary>
    public float delay;

    /// <summary>
    /// Fraction m used last frame; the next frame's fraction grows from it.
    /// </summary>
    private float _lastMovement;
    [SerializeField] private TrailRenderer _trail;

    /// <summary>
    /// Grows by one per moving frame, so the per-frame step grows too.
    /// </summary>
    private float _accelerationFactor = 1;

    public void Reset()
    {
        _play = false;
        _die = false;
        IsPaused = false;
        _lastMovement = 0;
        _accelerationFactor = 1f;
        _sprite = gameObject.GetComponent<UISprite>();

        _sprite.height = _sprite.width = Config.FlyParticleSize;
        
        if (_trail != null)
        {
            // The trail draws in the UI sorting layer and stays off until Update sees a nonzero
            // step.
            _trail.sortingLayerName = "UI";
            _trail.sortingOrder = 2;
            _trail.enabled = false;
        }
    }

    void Update()
    {
        if (!_play || _die || IsPaused)
            return;

        delay -= Time.deltaTime;
        
        // Waits while delay is still positive, so 0.1 s left at 60 fps holds the particle about
        // six frames.
        if (delay.CompareTo(0) > 0)
            return;

        var g = 0.02f;
        // Fraction of the remaining gap covered this frame. It grows by 0.02 × the frame count and
        // is capped at 0.25, then scaled by 60/targetFrameRate (by 1 when no target is set). At 60 fps
        // that gives 0.02, 0.06, 0.12, 0.20, then 0.25 from the fifth frame on.
        var m = Mathf.Min(_lastMovement + g*_accelerationFactor, .25f)*(Application.targetFrameRate > 0 ? 60f/Application.targetFrameRate : 1f);

        // Subtracting these later moves the dot a fraction m toward the target: a gap of 100 at m
        // 0.25 gives a step of 25, leaving 75.
        var dx = (transform.localPosition.x - _moveTo.x) * m;
        var dy = (transform.localPosition.y - _moveTo.y) * m;
        _trail.enabled = dx.CompareTo(0) != 0 || dy.CompareTo(0) != 0; 

        // Both steps are gaps scaled by m, so for positive m this holds once each axis gap is
        // under one unit; a gap of 0.8 at m 0.25 gives 0.2, below 0.25.
        if (Math.Abs(dx) < m && Math.Abs(dy) < m)
        {
            // Snaps exactly onto the target values and sets _die before recycling so Update stops
            // moving it.
            _die = true;
            transform.localPosition = new Vector3(_moveTo.x, _moveTo.y, 20);
            transform.localScale = new Vector3(_scaleTo.x, _scaleTo.y, 1);
            _sprite.color = _colorTo;
            core.modeLinkGame.RecycleAttackParticle(this);
        }
        else
        {
            transform.localPosition = new Vector3(transform.localPosition.x - dx, transform.localPosition.y - dy, 20);
            var sx = (transform.localScale.x - _scaleTo.x) * m;
            var sy = (transform.localScale.y - _scaleTo.y) * m;
            transform.localScale = new Vector3(transform.localScale.x - sx, transform.localScale.y - sy, 1);

            var r = (_sprite.color.r - _colorTo.r)*m;
            var gc = (_sprite.color.g - _colorTo.g)*m;
            var b = (_sprite.color.b - _colorTo.b)*m;
            // Alpha eases at a quarter of the rate: at m 0.25 only 0.0625 of the alpha gap closes
            // per frame.
            var a = (_sprite.color.a - _colorTo.a)*m*.25f;
            _sprite.color = new Color(_sprite.color.r - r, _sprite.color.g - gc, _sprite.color.b - b, _sprite.color.a - a);
        }

        _lastMovement = m;
        _accelerationFactor++;
    }

    /// <summary>
    /// Sends a held (paused) particle on to its target, starting with the given acceleration.
    /// </summary>
    public void MoveToTarget(float acceleration)
    {
        // A larger value skips the slow start: 5 with _lastMovement 0 gives 0.10 on the first
        // frame at 60 fps instead of 0.02.
        _accelerationFactor = acceleration;
        IsPaused = false;
    }

    public void setColor(Color c)
    {
        _sprite.color = c;
    }
    
    public void setColorByTypeInt (int blockTypeInt) {
        // Magenta at about 30% opacity, shared by the dot and trail of every special-block type.
        var goalLineColor = new Color32(255, 0, 255, 77);
        
        // Removes icons attached by earlier calls so a reused particle does not keep a stale one.
        Utility.DestroyChildren(transform);
        
        // Types without a case leave the sprite name, colour and trail tint as they were.
        switch ((BlockType)blockTypeInt)
        {

            case BlockType.COLOR_RED:
                _sprite.spriteName = "particle_red";
                _sprite.color = Color.white;
                // Renderer.material gives this renderer its own material instance, so the tint
                // affects only this trail.
                _trail.material.SetColor("_TintColor", new Color(1.0f, 0f, 0f, 0.3f));
                break;
		
            case BlockType.COLOR_BLUE:
                _sprite.spriteName = "particle_blue";
                _sprite.color = Color.white;
                _trail.material.SetColor("_TintColor", new Color(0.2f, 0.9f, 1f, 0.3f));
                break;
		
            case BlockType.COLOR_GREEN:
                _sprite.spriteName = "particle_green";
                _sprite.color = Color.white;
                _trail.material.SetColor("_TintColor", new Color(0.2f, 1f, 0f, 0.3f));
                break;
		
            case BlockType.COLOR_YELLOW:
                _sprite.spriteName = "particle_yellow";
                _sprite.color = Color.white;
                _trail.material.SetColor("_TintColor", new Color(1f, 0.9f, 0f, 0.3f));
                break;
            case BlockType.MATCHED_1LINE:
            case BlockType.MATCHED_2LINES:
            case BlockType.MATCHED_3LINES:
            case BlockType.MATCHED_XCROSS:
                _sprite.spriteName = "connecting_dot";
                _sprite.color = goalLineColor;
                _trail.material.SetColor("_TintColor", goalLineColor);
                // The icon is parented to the dot, its transform reset, shrunk to a quarter and
                // drawn at depth 10 over the dot; the bomb and thunder cases do the same.
                var line = core.specialBlockObject((BlockType)blockTypeInt, BlockItemGroup.SBG_LINE , false);

                line.transform.SetParent(_sprite.transform);
                line.transform.Reset();
                line.transform.localScale = Vector3.one*.25f;
                line.GetComponent<UISprite>().depth = 10;
                break;
            case BlockType.MATCHED_BOMB1:
            case BlockType.MATCHED_BOMB2:
            case BlockType.MATCHED_BOMB3:
                _sprite.spriteName = "connecting_dot";
                _sprite.color = goalLineColor;
                _trail.material.SetColor("_TintColor", goalLineColor);
                var bomb = core.specialBlockObject((BlockType)blockTypeInt, BlockItemGroup.SBG_BOMB , false);

                bomb.transform.SetParent(_sprite.transform);
                bomb.transform.Reset();
                bomb.transform.localScale = Vector3.one*.25f;
                bomb.GetComponent<UISprite>().depth = 10;
                break;
            case BlockType.MATCHED_THUNDER1:
            case BlockType.MATCHED_THUNDER2:
            case BlockType.MATCHED_THUNDER3:
                _sprite.spriteName = "connecting_dot";
                _sprite.color = goalLineColor;
                _trail.material.SetColor("_TintColor", goalLineColor);
                var thunder = core.specialBlockObject((BlockType)blockTypeInt, BlockItemGroup.SBG_THUNDER , false);

                thunder.transform.SetParent(_sprite.transform);
                thunder.transform.Reset();
                thunder.transform.localScale = Vector3.one*.25f;
                thunder.GetComponent<UISprite>().depth = 10;
                break;
        }

    }

    public void play()
    {
        _sprite = gameObject.GetComponent<UISprite>();

        // Each axis is offset independently within [-o, o], so the scatter point lies in a square
        // of side 2o around the current position.
        var o = Config.FlyParticleOffset;
        float offsetX = UnityEngine.Random.Range(-o, o);
        float offsetY = UnityEngine.Random.Range(-o, o);

        _move = new Vector3(transform.localPosition.x + offsetX, transform.localPosition.y + offsetY, transform.localPosition.z);

        _scale = transform.localScale;

        _color = _sprite.color;

		if(Config.FlyParticleFadeIn.CompareTo(0)>0)
		{
        	_sprite.alpha = 0f;
        	TweenAlpha.Begin(gameObject, Config.FlyParticleFadeIn, 1f);
		}
        // The TweenPosition is reused; its completion callback is attached only when first
        // created, and that callback restarts the acceleration and sets _play.
        var tpos = gameObject.GetComponent<TweenPosition>();
        if (tpos == null)
        {
            tpos = CommonMethod.moveTo(gameObject, _move, Config.FlyParticleTime, 0,
                UITweener.Style.Once, UITweener.Method.Linear,
                () =>
                {
                    _accelerationFactor = 1;
                    _lastMovement = 0f;
                    _play = true;
                });
            tpos.method = UITweener.Method.EaseOut;
        }

        // The tween waits for the fade-in too, so the particle appears in place before scattering.
        tpos.delay = Config.FlyParticleDelay + Config.FlyParticleFadeIn;
        tpos.from = transform.localPosition;
        tpos.to = _move;
        tpos.ResetToBeginning();
        tpos.PlayForward();

        _trail.time = Config.FlyParticleTail;

        if(Config.FlyParticleChain.CompareTo(0)>0)
        {
            delay = Config.FlyParticleChain * UnityEngine.Random.value;
        }
        
        // _play is left for the tween's completion to set.
        _die = false;
    }

    public IEnumerator Fly()
    {

        // A 0.3-second straight flight, fading alpha from 1 to 0.
        yield return StartCoroutine(Flying(transform.localPosition, _moveTo, 1f, 0f, 0.3f));

        // Clearing _play and setting _die keeps Update from moving the recycled dot.
        _play = false;
        _die = true;
        core.modeLinkGame.RecycleAttackParticle(this);
    }

    Vector2 GenerateOffset(float radius)
    {
        // A random angle about the z axis with a length in [-radius, radius]; negative lengths
        // flip the direction.
        return Quaternion.AngleAxis(UnityEngine.Random.value * 360f, Vector3.forward) * Vector3.right * UnityEngine.Random.Range(-radius, radius);
    }

    IEnumerator Flying(Vector3 pf, Vector3 pt, float af, float at, float dur)
    {
        WaitForEndOfFrame w = new WaitForEndOfFrame();
        float st = Time.time;
        float et = st + dur;
        while (Time.time < et)
        {
            // Progress follows Time.time, so t runs from 0 at the start toward 1 after dur
            // seconds.
            float t = Mathf.InverseLerp(st, et, Time.time);
            transform.localPosition = Vector3.Lerp(pf, pt, t);
            _sprite.alpha = Mathf.Lerp(af, at, t);
            yield return w;
        }
    }
}
