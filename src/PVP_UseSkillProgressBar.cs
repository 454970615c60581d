/*
 * Changes the animated progress bar so that a drop from full to empty plays a skill-use effect
 * instead of a plain update. setProgress remembers the last value. Only a change from exactly 1 to
 * 0 or below starts the coroutine, which spawns a particle on the cooldown icon and scales the bar
 * up. After 0.3 seconds it sets progress to 0, and it finishes with a short shrink-and-settle
 * while the gauge fades out.
 */
using UnityEngine;
using System.Collections;


public class PVP_useSkillProgressBar : AnimatedProgressBar
{
	[SerializeField]
	UISprite useSkillGuageSprite;
	[SerializeField]
	UISprite skillCDIcon;
    [SerializeField]
    GameObject useSkillParticle;
    private GameObject useSkillAnimation;

    private float lastProgress;

    public override void setProgress(float toProgress, float duration = 0f)
    {
        // For example, 1 then 0 plays the effect, but 0.99 then 0 goes through the base class.
        if (toProgress <= 0 && lastProgress == 1)
        {
            useSkillGuageSprite.alpha = 0;
            StartCoroutine(playUseSkillAnimation());
        }
        else
        {
            base.setProgress(toProgress, duration);
        }

        // This is updated on both branches, so a repeated 0 after the effect takes the base path.
        lastProgress = toProgress;
        return;
    }

    protected virtual IEnumerator playUseSkillAnimation()
    {
        useSkillGuageSprite.alpha = 0;

        // The particle destroys itself after one second, after which this reference compares as
        // null, so a new particle is spawned on the next trigger.
        if( useSkillAnimation == null )
        {
            useSkillAnimation = GameObject.Instantiate( useSkillParticle ) as GameObject;
            foreach (var audioSource in useSkillAnimation.GetComponentsInChildren<AudioSource>())
            {
                // The particle's sounds follow the local SFX volume setting.
                audioSource.volume = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;
            }
        	
            useSkillAnimation.transform.parent = skillCDIcon.transform;
            useSkillAnimation.transform.localScale = new Vector3(0.1f, 0.1f, 1.0f);
            useSkillAnimation.transform.localPosition = new Vector3( 0,0,0);
            Utility.ResetRenderOrder(useSkillAnimation, 10);
            Destroy(useSkillAnimation.gameObject, 1);
        }

        CommonMethod.faldInOut(useSkillGuageSprite.gameObject, 1            , 0.2f , 0f, UITweener.Style.Once, UITweener.Method.EaseOut);
        CommonMethod.scaleTo(gameObject, new Vector3(1.15f, 1.15f, 1.15f)   , 0.3f , 0f, UITweener.Style.Once, UITweener.Method.EaseOut);
        yield return new WaitForSeconds(0.3f);
        // The bar resets at the peak of the 1.15 scale-up, before it shrinks to 0.9 and returns to
        // 1.
        base.setProgress( 0 );
        CommonMethod.scaleTo (gameObject, new Vector3(0.9f,0.9f,0.9f),      0.1f , 0f, UITweener.Style.Once, UITweener.Method.EaseOut);
        CommonMethod.faldInOut(useSkillGuageSprite.gameObject, 0            , 0.1f , 0f, UITweener.Style.Once, UITweener.Method.EaseOut);
       yield return new WaitForSeconds(0.1f);
       CommonMethod.scaleTo( gameObject, Vector3.one,                       0.05f, 0f, UITweener.Style.Once, UITweener.Method.EaseOut);

    }

    
}
