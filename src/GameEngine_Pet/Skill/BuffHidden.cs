/*
 * Keeps a pet off stage until it enters. Hide marks the pet hidden and deactivates its object, and
 * OnStage brings it back with an entry move. Removing the buff always runs OnStage. BuffSupport
 * also enters when AllMemberDie fires, while BuffAmbush enters only on removal.
 */
using UnityEngine;

namespace GameEngine_Pet.Skill
{
  //隐身
  public abstract class BuffHidden : StatusLimit
  {
    protected BuffHidden()
      : base()
    {
    }

    public override void Setup(CoreGameSystem core, Pet pet, bool passive)
    {
      base.Setup(core, pet, passive);
      isPositive = true;
      isPassive = false;
      dontRemove = true;
    }

    #region 出場流程
    public virtual void Hide()
    {
      pet.IsHidden = true;
      pet.gameObject.SetActive(false);
    }

    public virtual void OnStage()
    {
      // OnStage acts only on a hidden pet, so calling it twice or on a visible pet does nothing.
      if (!pet.IsHidden) { return; }

      var trans = pet.transform.parent;
      var pos = Vector3.zero;
      if (pet.IsPlayer)
      {
        pos = new Vector3(-400, 0);
      }
      else
      {
        pos = new Vector3(400, 0);
      }
      trans.localPosition = pos;
      pet.IsHidden = false;
      pet.gameObject.SetActive(true);

      // A boss or entry pet that has an entry animation snaps into place after a short delay,
      // while core._canPlay is cleared and isBossEntry is set. Other pets slide from the side
      // offset to the centre over 70% of battlePetMoveInTime.
      if ((pet.PetData.IsBoss || pet.PetData.withEntry) && pet.HasEntryAnimation())
      {
        core.StartCoroutine(Utility.Delay(0.1f, () =>
        {
          trans.localPosition = Vector3.zero;
          pet.EntryPlay();
          pet.soundManager.Voice($"/pets/Pet{pet.PetData.pet_id}/voice_entry_{pet.PetData.pet_id}");
        }));

        core._canPlay = false;
        core.isBossEntry = true;
        core.displayAvailableBlocks();
      }
      else
      {
        core.StartCoroutine(Utility.Delay(0.1f, () =>
        {
          pet.EntryPlay();
          pet.StartCoroutine(Utility.Timer(Config.battlePetMoveInTime * 0.7f, (t) =>
          {
            trans.localPosition = Vector3.Lerp(pos, Vector3.zero, t);
            if (pet.PetData.IsBoss)
            {
              core.BossEntryFinished();
            }
          }, true));
        }));
      }
    }
    #endregion

    /// <summary>
    /// 玩家&敵方全滅會觸發
    /// </summary>
    public virtual void AllMemberDie()
    {
    }

    public override void BeforeRemove()
    {
      base.BeforeRemove();
      OnStage();
    }

    public class BuffSupport : BuffHidden
    {
      public BuffSupport() : base()
      {
      }

      public override void AllMemberDie()
      {
        base.AllMemberDie();
        OnStage();
      }
    }

    public class BuffAmbush : BuffHidden
    {
      public BuffAmbush() : base()
      {
      }
    }
  }
}
