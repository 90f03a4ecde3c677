/*
 * Layout group that places its children in a row by running the base layout calculations with
 * isVertical set to false. Axis 0 is therefore the main axis and axis 1 the cross axis.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace dortelor.tech
{

[AddComponentMenu("Layout/HH Horizontal Layout Group", 150)]
	public class hhHorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		protected hhHorizontalLayoutGroup()
		{}

		public override void CalculateLayoutInputHorizontal()
		{
			base.CalculateLayoutInputHorizontal();
			CalcAlongAxis(0, false);
		}

		public override void CalculateLayoutInputVertical()
		{
			CalcAlongAxis(1, false);
		}

		public override void SetLayoutHorizontal()
		{
			SetChildrenAlongAxis(0, false);
		}

		public override void SetLayoutVertical()
		{
			SetChildrenAlongAxis(1, false);
		}
	}

}
