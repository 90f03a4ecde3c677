using System;

/// <summary>
/// A card stat tuned per level: values[0] is level 1, and a level past the last keeps the last
/// value. CardUpgrades gives it the name it is listed under and the format it is shown in.
/// </summary>
[Serializable]
public class NumericUpgrade
{
	public enum ValueFormat
	{
		Float,
		Int
	}

	/// <summary>
	/// Names the stat (and its format) where a field holds it; without a name the field's owner
	/// gives one.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class CustomPropertyAttribute : Attribute
	{
		public string name;
		public ValueFormat valueFormat;

		public CustomPropertyAttribute(ValueFormat valueFormat) : this(null, valueFormat)
		{
		}

		public CustomPropertyAttribute(string name, ValueFormat valueFormat)
		{
			this.name = name;
			this.valueFormat = valueFormat;
		}
	}

	public float[] values;

	public string name { get; private set; }

	private ValueFormat valueFormat = ValueFormat.Float;

	public NumericUpgrade()
	{
	}

	public NumericUpgrade(float[] values)
	{
		this.values = values;
	}

	public bool HasData()
	{
		return values != null && values.Length > 0;
	}

	public bool IsUpgradeable()
	{
		return HasData() && values.Length > 1;
	}

	public void SetName(string name)
	{
		this.name = name;
	}

	public void SetValueFormat(ValueFormat valueFormat)
	{
		this.valueFormat = valueFormat;
	}

	/// <summary>
	/// An upgrade with no data is 0; an Int stat is rounded.
	/// </summary>
	public float GetUpgradeValue(int level)
	{
		if (!HasData())
		{
			return 0;
		}
		float value = values[Math.Max(0, Math.Min(level, values.Length) - 1)];
		return valueFormat == ValueFormat.Int ? (float)Math.Round(value) : value;
	}
}
