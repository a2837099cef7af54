namespace Halfling.Serialization.Binary
{
    public partial class BinarySerializer
    {
        /// <summary>
        /// Gets the weight of the field.
        /// </summary>
        /// <param name="fsi">Field to get the weight of.</param>
        /// <returns>Weight of the field.</returns>
        private static float get_weight(FieldSerializationInfo fsi)
        {
            return fsi.Weight;
        }

        /// <summary>
        /// Gets the weight of the property.
        /// </summary>
        /// <param name="psi">Property to get the weight of.</param>
        /// <returns>Weight of the property.</returns>
        private static float get_weight(PropertySerializationInfo psi)
        {
            return psi.Weight;
        }

        /// <summary>
        /// Gets the weight of the field.
        /// </summary>
        /// <param name="fdi">Field to get the weight of.</param>
        /// <returns>Weight of the field.</returns>
        private static float get_weight(FieldDeserializationInfo fdi)
        {
            return fdi.Weight;
        }

        /// <summary>
        /// Gets the weight of the property.
        /// </summary>
        /// <param name="pdi">Property to get the weight of.</param>
        /// <returns>Weight of the property.</returns>
        private static float get_weight(PropertyDeserializationInfo pdi)
        {
            return pdi.Weight;
        }
    }
}
