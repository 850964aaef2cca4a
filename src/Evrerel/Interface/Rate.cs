/*
 * Star-rating alert in which clicking a star lights it and every star before it and turns off the
 * stars after it. The OK button reports the choice and then closes. Cancel, and the back button
 * when a cancel button exists, report Ignore and a value of 0.
 */
using System;
using System.Linq;
using Evrerel.Service;

namespace Evrerel.Interface
{
	public class Rate : Alert
	{
		public CheckBox[] stars = new CheckBox[0];
	    
		public Action<RateNotificationCenter.UserActionType> OnSubmit;
	    public Action<int> OnSubmitWithValue;

		public override void Awake()
		{
			base.Awake();
		    if (null != buttonOk)
		    {
		        buttonOk.OnButtonClick = (_) =>
		        {
		            SubmitResult();
		            Close();
		        };
		    }

		    if (null != buttonCancel)
		    {
                buttonCancel.OnButtonClick = (_) =>
                {
                    if (OnSubmit != null)
                    {
                        OnSubmit(RateNotificationCenter.UserActionType.Ignore);
                    }
                    if (OnSubmitWithValue != null)
                    {
                        OnSubmitWithValue(0);
                    }
                    Close();
                };

		    }
                
            
		}

		void Start()
		{
			// All stars start lit, so submitting without a click counts every star.
			foreach (var star in stars)
			{
				star.SetOn(true);
				star.OnButtonClick = ChangeStarsState;
			}
		}

		void ChangeStarsState (Button who)
		{
			var flag = false;
			// With five stars and the third clicked, flag turns true only after the third is set,
			// so stars 1 to 3 are lit and 4 and 5 are off.
			foreach (var star in stars)
			{
				star.SetOn(!flag);
				flag |= star == who;
			}
		}

		public override void OnBackButtonPressed()
		{
            if (null != buttonCancel)
            {
                buttonCancel.OnButtonClick(buttonCancel);
            }
            else
            {
                Close();
            }
		}

		void SubmitResult()
		{
            // OnSubmit gets Ignore when there are no stars or the first is off. Otherwise it gets
            // Like when the second-to-last star is lit (or the last star, with two or fewer
            // stars), and Feedback when it is not. With five stars, four or more lit means Like.
            if (OnSubmit != null)
            {
                var lastStarOrNull = stars.FirstOrDefault();
                if (null == lastStarOrNull || !lastStarOrNull.GetOn())
                {
                    OnSubmit(RateNotificationCenter.UserActionType.Ignore);
                    return;
                }

                var secondToLastStarOrNull = stars.Length > 2 ? stars[stars.Length - 2] : stars.LastOrDefault();
                if (null != secondToLastStarOrNull && secondToLastStarOrNull.GetOn())
                {
                    OnSubmit(RateNotificationCenter.UserActionType.Like);
                    return;
                }
                OnSubmit(RateNotificationCenter.UserActionType.Feedback);
            }
            if (OnSubmitWithValue != null)
            {
                int selectStarAmount = 0;
                foreach (var star in stars)
                {
                    if (star != null && star.GetOn())
                    {
                        selectStarAmount++;
                    }
                }
                OnSubmitWithValue(selectStarAmount);
            }
		}
	}
}
