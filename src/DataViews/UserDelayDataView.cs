/*
 * Shows a DelayDataView with only its delay control. Both visibility properties stay Collapsed,
 * and Delay reads through to the wrapped view on each access.
 */
using System;
using System.Windows;

using CobraMote.AmpControls;

namespace CobraMote.DataViews
{
    public class UserDelayDataView : AbstractDataView
    {
		private readonly DelayDataView mInnerDataView;

        public UserDelayDataView(DelayDataView dataView)
        {
            if (dataView == null)
			{
                throw new ArgumentNullException("dataView");
			}

            mInnerDataView = dataView;
            // DisplayName is copied once here, so later changes on the wrapped view do not appear.
            DisplayName = dataView.DisplayName;
        }

        public Visibility InvertedVisibility
        {
            get { return Visibility.Collapsed; }
        }

        public Visibility GainVisibility
        {
            get { return Visibility.Collapsed; }
        }

        public DspControlBase Delay
        {
			get { return mInnerDataView.Delay; }
        }
    }
}
