/*
 * Gathers a card's NumericUpgrade fields into a map keyed by name, found by reflection over the
 * pitching, batting and fielding attribute objects. It keeps a sorted name list that fixes
 * enumeration order. The copy constructor and MergeUpgrades let one set be extended with the names
 * of another, adding empty upgrades for names it lacks, so two sets can be lined up name by name.
 */
using dortelor.tech;
using System.Collections.Generic;
using System.Reflection;

public class CardUpgrades : System.Collections.Generic.IEnumerable<NumericUpgrade>
{
    private hhDictionary<string, NumericUpgrade> upgradeById;
    private List<string> upgradeNames;
    private int level;

    /// <summary>
    /// Takes each instance field, public or not, whose type NumericUpgrade can be assigned to and
    /// whose value HasData. The key is the field name; when the field has a CustomProperty
    /// attribute, the key is instead the override if it is non-empty, else the attribute's name.
    /// The format is Float unless the attribute sets one. Name and format are written into the
    /// upgrade itself. With an empty prefix the key is the bare name; with prefix "p" it becomes
    /// "p.name".
    /// </summary>
    static void CreateProjectileUpgradeMap<T>(T playerSkill, hhDictionary<string, NumericUpgrade> projectileUpgradeMap, string prefix, string nameOverride = null)
    {
        System.Reflection.FieldInfo[] fields = playerSkill.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
        foreach (var field in fields)
        {
            if (field.FieldType.IsAssignableFrom(typeof(NumericUpgrade)))
            {
                NumericUpgrade.ValueFormat numberFormat = NumericUpgrade.ValueFormat.Float;
                string name = field.Name;
                NumericUpgrade.CustomPropertyAttribute customAttr = field.GetCustomAttribute<NumericUpgrade.CustomPropertyAttribute>();
                if (customAttr != null)
                {
                    name = string.IsNullOrEmpty(nameOverride) ? customAttr.name : nameOverride;
                    numberFormat = customAttr.valueFormat;
                }
                NumericUpgrade numericUpgrade = (NumericUpgrade)field.GetValue(playerSkill);
                if (numericUpgrade.HasData())
                {
                    numericUpgrade.SetValueFormat(numberFormat);
                    numericUpgrade.SetName(name);
                    string id = $"{prefix}{(string.IsNullOrEmpty(prefix) ? "" : ".")}{name}";
                    projectileUpgradeMap.Add(id, numericUpgrade);
                }
            }
        }
    }

    public CardUpgrades(CardTuning.SerializableCard p)
    {
        upgradeById = new hhDictionary<string, NumericUpgrade>();

        foreach (CardTuning.PitchingAttributes pitchAttr in p.pitchingAttributes)
        {
            // Each pitch's own id replaces the attribute name, giving one key per pitch.
            CreateProjectileUpgradeMap(pitchAttr, upgradeById, "", pitchAttr.id);
        }
        CreateProjectileUpgradeMap(p.battingAttributes, upgradeById, "");
        CreateProjectileUpgradeMap(p.fieldingAttributes, upgradeById, "");

        upgradeNames = new List<string>(upgradeById.Keys);
        upgradeNames.Sort();
    }

    public CardUpgrades(CardUpgrades basePlayer)
    {
        upgradeNames = new List<string>();
        upgradeById = new hhDictionary<string, NumericUpgrade>();

        // Add all the base upgrades
        foreach (NumericUpgrade upgrade in basePlayer)
        {
            // Keys by each upgrade's name, taken in the base set's sorted order.
            upgradeNames.Add(upgrade.name);
            upgradeById.Add(upgrade.name, upgrade);
        }
    }

    public void MergeUpgrades(CardUpgrades addPlayer)
    {
        foreach (NumericUpgrade upgrade in addPlayer)
        {
            // A name already present keeps its own upgrade; a missing name gets an upgrade with no
            // values, so afterwards this set contains every name of addPlayer.
            if (!upgradeById.ContainsKey(upgrade.name))
            {
                upgradeNames.Add(upgrade.name);
                NumericUpgrade emptyUpgrade = new NumericUpgrade(new float[0]);
                emptyUpgrade.SetName(upgrade.name);
                upgradeById[emptyUpgrade.name] = emptyUpgrade;
            }
        }
        upgradeNames.Sort();
    }

    public IEnumerator<NumericUpgrade> GetEnumerator()
    {
        foreach (string name in upgradeNames)
        {
            yield return upgradeById.get(name);
        }
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public List<string> GetNames()
    {
        return upgradeNames;
    }

    public string GetUpgradeValue(string id, int level)
    {
        return upgradeById[id].GetUpgradeValue(level).ToString();
    }

    public string GetUpgradeName(string id)
    {
        return upgradeById[id].name;
    }

    public bool IsUpgradeable(string id)
    {
        return upgradeById[id].IsUpgradeable();
    }
}
