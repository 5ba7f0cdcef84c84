/*
 * Declares a contract for converting an object to a data object and restoring it.
 */
namespace world {
	public interface ISerializable {
		object serialize();
		void deserialize(object data);
	}
}
