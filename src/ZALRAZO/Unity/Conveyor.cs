/*
 * Moves rigidbodies touching this object and scrolls a texture while powered. Changing active
 * calls PowerOn or PowerOff, and each replaces the running DOTween sequence with one that eases
 * currentSpeed toward speed or toward zero. OnCollisionStay collects touching rigidbodies into
 * items. Each FixedUpdate with a nonzero speed pushes them by mode, clears the list and advances
 * the texture offset.
 */
using DG.Tweening;
using ZALRAZO.Extensions;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Serialization;

namespace ZALRAZO.Unity
{
  [AddComponentMenu("ZALRAZO/Conveyor")]
  public class Conveyor : MonoBehaviour, IActivable, ISequence
  {
    public enum Mode
    {
      SetPosition,
      SetVelocity,
      AddForce,
      AddForceWithVelocity,
      AddForceWithAcceleration,
      AddRelativeForceWithImpulse
    }

    public  Mode    mode;
    public  Vector3 direction;
    public  Vector3 normal;

    public  GameObject materialObject;

    public  int      materialIndex;
    public  Vector2  materialTextureDirection;
    
    private Sequence currentSequence;
    
    private float currentSpeed;
    
    [SerializeField] private bool _active = true;
    
    public float              speed                 = 1;
    public float              acceleration          = 1;
    public DG.Tweening.Ease   accelerationEase      = DG.Tweening.Ease.Linear;
    public float              deceleration          = 1;
    public DG.Tweening.Ease   decelerationEase      = DG.Tweening.Ease.Linear;
    public MultiStateAudioSource multiStateAudioSource = new MultiStateAudioSource();
    
    /// <summary>
    /// Rigidbodies gathered by OnCollisionStay since the last processed step. The list is emptied
    /// only when FixedUpdate runs with a nonzero speed.
    /// </summary>
    private List<Rigidbody> items = new List<Rigidbody>();

    public bool active
    {
      get => _active;
      set
      {
        // Only a real change starts a new ramp, so assigning the same value leaves the current
        // tween running.
        if (_active != value)
        {
          _active = value;
          UpdatePowerState();
        }
      }
    }
    
    private void Reset()
    {
      direction    = transform.forward.normalized;
      normal       = transform.up.normalized;
      materialObject         = gameObject;
    }

    private void Start()
    {
      UpdatePowerState();
    }

    public void UpdatePowerState()
    {
      if(_active)
        PowerOn();
      else
        PowerOff();
    }

    public void PowerOn()
    {
      // Wakes bodies collected while the belt was stopped so the physics engine simulates them
      // again.
      foreach (var item in items)
      {
        if (item != null)
        {
          item.WakeUp();
        }
      }
      
      multiStateAudioSource?.PlayStart();
      // The ramp is built before Kill, so its start value is the speed reached so far, not the
      // killed tween's end value. It lasts acceleration seconds; for example, 0 to speed 2 over 1
      // second.
      var accell = DOVirtual.Float(currentSpeed, speed, acceleration, (newSpeed) => currentSpeed = newSpeed)
        .SetEase(accelerationEase);
      // Completing the old sequence keeps two tweens from writing currentSpeed at the same time.
      Kill(true);
      currentSequence = DOTween.Sequence();
      currentSequence.Append(accell);
    }

    public void PowerOff()
    {
      foreach (var item in items)
      {
        if (item != null)
        {
          item.velocity = Vector3.zero;
        }
      }
      
      multiStateAudioSource?.PlayStop();
      var decell = DOVirtual.Float(currentSpeed, 0, deceleration, (newSpeed) => currentSpeed = newSpeed)
        .SetEase(decelerationEase);
      Kill(true);
      currentSequence = DOTween.Sequence();
      currentSequence.Append(decell);
    }

    private void OnCollisionStay(Collision collisionInfo)
    {
      // IndexOf keeps each rigidbody in the list at most once until the list is cleared.
      if (collisionInfo.rigidbody && items.IndexOf(collisionInfo.rigidbody) < 0)
        items.Add(collisionInfo.rigidbody);
    }

    void ProcessObjects(float deltaTime)
    {
      for (var index = 0; index < items.Count; index++)
      {
        var item = items[index];
        
        if (item != null && item.gameObject != null)
        {
          // Angular velocity is cleared each step so bodies ride the belt without spinning.
          item.angularVelocity = Vector3.zero;
          // direction is treated as local and scaled by the eased speed. With direction (0,0,1),
          // currentSpeed 2 and a 0.02 s step, SetPosition moves a body 0.04 units along the belt's
          // forward axis.
          Vector3 vSpeed = transform.TransformDirection(direction) * currentSpeed;

          switch (mode)
          {
            case Mode.SetPosition:
              var target = item.position + vSpeed * deltaTime;
              item.MovePosition(target);
              break;
            case Mode.SetVelocity:
              item.velocity = vSpeed;
              break;
            case Mode.AddForce:
              item.AddForce(vSpeed);
              break;
            case Mode.AddForceWithVelocity:
              item.AddForce(vSpeed / 100.0f, ForceMode.VelocityChange);
              break;
            case Mode.AddForceWithAcceleration:
              item.AddForce(vSpeed, ForceMode.Acceleration);
              break;
            case Mode.AddRelativeForceWithImpulse:
              // AddRelativeForce expects local coordinates, so the world vector is first rotated
              // by the inverse of the body's rotation.
              item.AddRelativeForce(Quaternion.Inverse(item.rotation) * vSpeed / 10.0f, ForceMode.Impulse);
              break;
          }
        }
      }
      items.Clear();
    }

    void ProcessMaterial(float deltaTime)
    {
      if (materialObject)
      {
        Renderer rendererOfObject = materialObject.GetComponent<Renderer>();

        if (rendererOfObject)
        {
          // Renderer.material and materials return per-renderer instances, so scrolling does not
          // change the shared material asset.
          Material materialOfObject = rendererOfObject.material;
          
          if (materialIndex >= 0 && materialIndex < rendererOfObject.materials.Length)
            materialOfObject = rendererOfObject.materials[materialIndex];
          
          if (materialOfObject)
          {
            var vOffset = materialOfObject.mainTextureOffset;
            
            vOffset.x += currentSpeed * deltaTime * materialTextureDirection.x;
            vOffset.y += currentSpeed * deltaTime * materialTextureDirection.y;

            // The offset is wrapped down by one. For example, 0.99 plus 2 × 0.02 × 1 gives 1.03,
            // which is stored as 0.03.
            if (vOffset.x > 1.0f)
              vOffset.x -= 1.0f;
            
            if (vOffset.y > 1.0f)
              vOffset.y -= 1.0f;
            
            materialOfObject.mainTextureOffset = vOffset;
          }
        }
      }
    }

    void FixedUpdate()
    {            
      // At exactly zero speed nothing moves, and items keeps accumulating until the belt runs
      // again.
      if ( currentSpeed != 0.0f )
      {
        ProcessObjects(Time.fixedDeltaTime);
        ProcessMaterial(Time.fixedDeltaTime);
      }
    }
    
    public void Kill(bool complete = false)
    {
      currentSequence?.Kill(complete);
    }
    
    public void Complete(bool withCallbacks = true)
    {
      currentSequence?.Complete(withCallbacks);
    }
  }
}
