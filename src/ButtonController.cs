using UnityEngine;
using DG.Tweening;

/// <summary>
/// This class controls a button, moving and breaking obstacles and triggering actions like a press
/// </summary>
public class ButtonController : MonoBehaviour
{
    /// <summary>
    /// The trigger
    /// </summary>
    public GameObject Trigger;
    /// <summary>
    /// The base
    /// </summary>
    public GameObject Base;
    /// <summary>
    /// The target
    /// </summary>
    public GameObject Target;
    /// <summary>
    /// The action on target
    /// </summary>
    public Vector2 ActionOnTarget;
    /// <summary>
    /// The duration of action
    /// </summary>
    public float DurationOfAction;
    /// <summary>
    /// if the batton should move to an initian position after an action is done.
    /// </summary>
    public bool RefreshAfterTrigger;

    /// <summary>
    /// If the button is currently triggered
    /// </summary>
    private bool _triggered;
    /// <summary>
    /// The value, if the button should lock or breake. If the value is negative,
    /// the action is reverted!
    /// </summary>
    private int _going;
    /// <summary>
    /// The trigger move distance
    /// </summary>
    private const float _triggerMoveDistance = 0.15f;
    /// <summary>
    /// The trigger move time
    /// </summary>
    private const float _triggerMoveTime = 0.3f;

    /// <summary>
    /// Awake calls on object instantiate
    /// </summary>
    private void Awake()
    {
        _triggered = false;
        // The first press applies ActionOnTarget forward and the sign flips after each press. With
        // ActionOnTarget.x = 3, presses move Target +3, then -3, then +3.
        _going = 1;
    }

    /// <summary>
    /// Update gets called every frame
    /// </summary>
    private void Update ()
    {
	
	}

    /// <summary>
    /// Gets called when on trigger with a other object
    /// </summary>
    private void OnTriggerEnter2D()
    {
        // _triggered blocks new presses until it is cleared in TriggerBackToPosition or Refresh.
        // With RefreshAfterTrigger false nothing clears it, so the button works once.
        if(_triggered == false)
        {
            _triggered = true;

            //presses the button
            if(Trigger.transform.position.x > Base.transform.position.x)
            {
                // The trigger is pushed 0.15 toward Base, measured from this object's position,
                // not from the trigger's own position.
                if(RefreshAfterTrigger == false)
                {
                    Trigger.transform.DOMoveX(gameObject.transform.position.x - _triggerMoveDistance, _triggerMoveTime);
                }
                else
                {
                    Trigger.transform.DOMoveX(gameObject.transform.position.x - _triggerMoveDistance, _triggerMoveTime).OnComplete(TriggerBackToPosition);
                }
            }
            else
            {
                if (RefreshAfterTrigger == false)
                {
                    Trigger.transform.DOMoveX(gameObject.transform.position.x + _triggerMoveDistance, _triggerMoveTime);
                }
                else
                {
                    Trigger.transform.DOMoveX(gameObject.transform.position.x + _triggerMoveDistance, _triggerMoveTime).OnComplete(TriggerBackToPosition);
                }
            }

            //triggers the action on the target
            if (ActionOnTarget.x != 0)
            {
                // Tweens on ButtonController objects inside Target are stopped first, so none of
                // them keeps driving its own position while Target moves.
                ButtonController[] buttonControllers = Target.GetComponentsInChildren<ButtonController>();
                foreach (ButtonController controller in buttonControllers)
                {
                    controller.gameObject.transform.DOKill();
                }

                Target.transform.DOMoveX(Target.transform.position.x + ActionOnTarget.x * _going, DurationOfAction);
            }

            if (ActionOnTarget.y != 0)
            {
                Target.transform.DOMoveY(Target.transform.position.y + ActionOnTarget.y * _going, DurationOfAction);
            }

            //triggers the reversion
            _going = _going * -1;      
        }
    }

    /// <summary>
    /// Triggers the back to position.
    /// </summary>
    private void TriggerBackToPosition()
    {
        // The trigger returns to the side of Base it started on, 0.15 from this object's position.
        float moveDistance = _triggerMoveDistance;
        if (Trigger.transform.position.x <= Base.transform.position.x)
            moveDistance = -moveDistance;

        // When the target move takes no longer than the press, the button is released right away
        // and the trigger returns in 0.3 s.
        if (DurationOfAction <= _triggerMoveTime)
        {
            _triggered = false;
            Trigger.transform.DOMoveX(gameObject.transform.position.x + moveDistance, _triggerMoveTime);
        }
        else
        {
            // Otherwise the return waits DurationOfAction - 0.6, clamped at 0. With a 2 s action:
            // 0.3 s press + 1.4 s wait + 0.3 s return = 2 s, so the button frees up just as Target
            // arrives.
            float delayBackToClick = DurationOfAction - 0.6f;

            if(delayBackToClick < 0)
            {
            	delayBackToClick = 0;
            }
            Trigger.transform.DOMoveX(gameObject.transform.position.x + moveDistance, _triggerMoveTime).SetDelay(delayBackToClick).OnComplete(Refresh);
        }
    }

    /// <summary>
    /// Refreshes this instance.
    /// </summary>
    private void Refresh()
    {
        _triggered = false;
    }
}
