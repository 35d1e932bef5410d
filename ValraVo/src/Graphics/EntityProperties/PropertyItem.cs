/*
 * Pairs a name with an EntityProperty held in a public field, so calls made on that field update
 * the stored struct rather than a copy.
 */
namespace ValraVo.Graphics.EntityProperties
{
    internal class PropertyItem
    {
        public EntityProperty EntityProperty;

        public string Name { get; set; }

        public PropertyItem(string name, EntityProperty entityProperty)
        {
            Name = name;
            this.EntityProperty = entityProperty;
        }
    }
}
