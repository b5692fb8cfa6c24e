/*
 * One venue from the server's list: its id and the title shown to the user.
 */
public class CityData
{
	public string id;
	public string address;

	public CityData(string id, string address) {
		this.id = id;
		this.address = address;
	}
}
