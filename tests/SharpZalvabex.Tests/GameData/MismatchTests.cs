using Mellero.Common.Rom;
using Xunit;

namespace SharpZalvabex.Tests.GameData
{
    public class MismatchTests
    {
        [Fact]
        public void EquipableGivesEachPredefinedAttributeItsOwnDefence()
        {
            var eq = new NItem.Equipable(null);
            eq.attrADefense = 1; eq.attrBDefense = 2; eq.attrCDefense = 3;
            eq.attrDDefense = 4; eq.attrEDefense = 5; eq.attrFDefense = 6;
            // G and H name indexes past the six predefined attributes: nothing to hold them
            eq.attrGDefense = 7; eq.attrHDefense = 8;

            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 0, 0 }, new[] { eq.attrADefense, eq.attrBDefense, eq.attrCDefense,
                eq.attrDDefense, eq.attrEDefense, eq.attrFDefense, eq.attrGDefense, eq.attrHDefense });
            // letter N is predefinedAttributes[N], as in Cast and NSkill
            for (int i = 0; i < Attribute.predefinedAttributes.Length; i++)
                Assert.Equal(i + 1, eq.EditAttrDefenceList.Find(a => a.attribute == Attribute.predefinedAttributes[i]).value);
        }
    }
}
