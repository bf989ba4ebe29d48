/*
 * Static helpers shared across the game: bit flags packed in ints, PlayerPrefs upgrade keys, 2D
 * raycasts that also draw a debug line, screen-relative GUI sizing, projectile ballistics, and
 * byte-array, file and JSON persistence under Application.persistentDataPath. ColliderManager
 * keeps the hits and side counts of its last ray in public fields, so callers read them after
 * calling prepareCollidersList. The level helpers treat an int as a bitmask in which bit i unlocks
 * level i+1, and they build on getB and addToArray. LoadObject chains loadFile, saveFile and the
 * JsonUtility wrappers. SetHeader/GetHeader and SizeInfoAppend/SizeInfoExtract each form a
 * write/read pair.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public static class Tools {

	public const int LAYER_CHARACTER = 9, LAYER_BASE = 11, LAYER_ENEMY = 8, LAYER_ENEMY_BASE = 10; // item weapons: the vampires and their base (bear weapons), the bears and theirs (vampire weapons)
	public const byte GREEN_PLASMA = 2; // CharacterController trigger bit: plasma debuff on (bits 0, 1 are the units' own)

	/// <summary>
	/// Tests one bit. For data 5 (binary 101), index 2 gives true and index 1 gives false.
	/// </summary>
	public static bool getB(this int data, byte index){
		if((data & (1 << index)) >> index == 0)
			return false;
		return true;
	}

	/// <summary>
	/// Sets or clears one bit in place. For data 5, setting index 1 gives 7, and clearing index 0
	/// gives 4.
	/// </summary>
	public static void set(ref int data, byte index, bool boolean){
		if(boolean)
			data |= (1 << index);
		else 
			data &= ~(1 << index);
	}

	/// <summary>
	/// The PlayerPrefs key is the two names joined by an underscore, so "a" and "hp" read "a_hp".
	/// setUpgrades writes the same key.
	/// </summary>
	public static int getUpgrades(string name, string upgrade_name, int default_value)
	{
		return PlayerPrefs.GetInt(name+"_"+upgrade_name, default_value);
	}

	public static void setUpgrades(string name, string upgrade_name, int upgrade_level)
	{
		PlayerPrefs.SetInt(name+"_"+upgrade_name, upgrade_level);
	}

	public static byte[] getCharecterUpgradesOld(string name, int upgrades_count)
	{
		string data = "0 0 0";
        if(data == null)
        {
            return new byte[upgrades_count];
        }
        string[] value = data.Split(' ');
        if (value.Length > 1)
        {
            byte[] result = new byte[value.Length];
            int i = 0;
            foreach (string v in value)
            {
                try
                {
                    result[i] = byte.Parse(v);
                }
                catch (System.FormatException e) { result[i] = 0; Debug.LogError(e); }
                catch (ArgumentNullException e)  { result[i] = 0; Debug.LogError(e); }
                catch (OverflowException e)      { result[i] = 0; Debug.LogError(e); }
                i++;
            }
            return result;
        }
        return new byte[upgrades_count];
	}

	//Raycast метод
public static RaycastHit2D hitVector(Vector2 position, Vector2 direction, float distance, int mask, Color color){
		RaycastHit2D hit = Physics2D.Raycast (position, direction, distance, mask);
		Debug.DrawLine (position, position + direction * distance, color);
		return hit;
	}

	public static RaycastHit2D hitVector(Vector2 position, Vector2 direction, float distance, int mask){
		RaycastHit2D hit = Physics2D.Raycast (position, direction, distance, mask);
		Debug.DrawLine (position, position + direction * distance, Color.red);
		return hit;
	}

	public static RaycastHit2D hitVector(Vector2 position, Vector2 direction, float distance){
		RaycastHit2D hit = Physics2D.Raycast (position, direction, distance);
		Debug.DrawLine (position, position + direction * distance, Color.red);
		return hit;
	}

	public static RaycastHit2D[] hitsVector(Vector2 position, Vector2 direction, float distance){
		RaycastHit2D[] hits = Physics2D.RaycastAll (position, direction, distance);
		Debug.DrawLine (position, position + direction * distance, Color.red);
		return hits;
	}

	public static RaycastHit2D[] hitsVector(Vector2 position, Vector2 direction, float distance, int mask){
		RaycastHit2D[] hits = Physics2D.RaycastAll (position, direction, distance, mask);
		Debug.DrawLine (position, position + direction * distance, Color.red);
		return hits;
	}

	public static RaycastHit2D[] hitsVector(Vector2 position, Vector2 direction, float distance, int mask, Color color){
		RaycastHit2D[] hits = Physics2D.RaycastAll (position, direction, distance, mask);
		Debug.DrawLine (position, position + direction * distance, color);
		return hits;
	}
	
	/// <summary>
	/// Casts rightward along height y between the two x values in either order. For x1 5 and x2 2,
	/// the ray starts at (2, y) with distance 3.
	/// </summary>
	public static RaycastHit2D[] hitsVector(float x1, float x2, float y, int mask){
		Vector2 start = new Vector2();
		float distance = 0;
		if (x1 <= x2) {
			distance = x2-x1;
			start = new Vector2(x1, y);
		} else {
			distance = x1-x2;
			start = new Vector2(x2, y);
		}
		
		RaycastHit2D[] hits = Physics2D.RaycastAll (start, Vector2.right, distance, mask);
		Debug.DrawLine (start, start + Vector2.right * distance, Color.red);
		return hits;
	}
	//Screen
	public static Rect scaleRectH(float x, float y, float w, float h){
		float width = Screen.width * (w);
		float height = Screen.height* (h);
		float _x = (Screen.width) * x;
		float _y = (Screen.height) * y;
		
		return new Rect(_x, _y, width, height);
	}
	
	/// <summary>
	/// Every value scales by Screen.height, so equal w and h give a square whatever the aspect
	/// ratio.
	/// </summary>
	public static Rect scaleRectW(float x, float y, float w, float h){
		float width = Screen.height * (w);
		float height = Screen.height * (h);
		float _x = (Screen.height) * x;
		float _y = (Screen.height) * y;
		
		return new Rect(_x, _y, width, height);
	}

	public static float size(float value){
		return (Screen.height * value);
	}

	public static GUIStyle defaultStyle(TextAnchor anchor){
		// Font size is 3% of the screen height, so it is 32 on a 1080-pixel-high screen.
		return new GUIStyle(GUI.skin.button){ normal = {textColor = Color.white}, fontSize = (int)size(0.03f), alignment = anchor };
	}

	public static GUIStyle defaultStyle(TextAnchor anchor, float font_size, Color color){
		return new GUIStyle(GUI.skin.button){ normal = {textColor = color}, fontSize = (int)size(font_size), alignment = anchor };
	}

	/// <summary>
	/// Returns a launch velocity at a fixed 45 degrees that lands on the target. Setting the
	/// vertical part to the horizontal length tilts the direction to 45 degrees. The range term
	/// then adds h, since tan 45 is 1, giving v = sqrt((d + h)·g·scale). For d 10, h 0, g 9.81 and
	/// scale 1, v is about 9.9 along the up-diagonal.
	/// </summary>
	public static Vector3 calcBallisticVelocityVector(float gravity_scale, Vector3 source, Vector3 target){

		Vector3 direction = target - source;
		float h = direction.y;
		direction.y = 0;
		float distance = direction.magnitude;
		float angle = Mathf.PI * 45 / 180;

		
		direction.y = distance * Mathf.Tan(angle);
		distance += h / Mathf.Tan(angle);
		 
		// Physics.gravity is the 3D setting, scaled here by gravity_scale rather than by the
		// Physics2D gravity.
		float velocity = Mathf.Sqrt(distance * Physics.gravity.magnitude * gravity_scale / Mathf.Sin(2 * angle));
		return velocity * direction.normalized; 
	}

	/// <summary>
	/// Calculates the angle.
	/// </summary>
	/// <returns>The angle.</returns>
	/// <param name="directFire">If true, the low trajectory. if set to false high trajectory.</param>
	/// <param name="gravity_scale">Gravity scale.</param>
	/// <param name="velocity">Velocity.</param>
	/// <param name="source">Source position.</param>
	/// <param name="target">Target position.</param>
	public static float CalcAngle (bool directFire, float gravity_scale, float velocity, Vector2 source, Vector2 target) {

		Vector2 direction = target - source;
		float h = direction.y;
		float distance = direction.x;
		float GRAV = Mathf.Abs(Physics.gravity.magnitude * gravity_scale);
		
		// Uses the projectile-angle discriminant v⁴ − g(g·x² + 2·h·v²). When it is negative, the
		// target is beyond reach at this speed and the method returns 0.
		float inRoot = velocity*velocity*velocity*velocity - GRAV*(GRAV *(distance*distance) + 2 *h*(velocity*velocity));
		if (inRoot >= 0f) {
			inRoot = Mathf.Sqrt(inRoot);
			// The minus root gives the flatter of the two angles, and the plus root gives the lob.
			// The result is in degrees, and the x distance is signed, so a target to the left
			// yields a negative value.
			if (directFire) return Mathf.Atan((velocity*velocity - inRoot)/(GRAV*distance)) * Mathf.Rad2Deg;
			else return Mathf.Atan((velocity*velocity + inRoot)/(GRAV*distance)) * Mathf.Rad2Deg;
		}
		return 0f;
	}

	/// <summary>
	/// At 45 degrees this simplifies to sqrt(g·distance), using unscaled 3D gravity. For distance
	/// 10 that is about 9.9.
	/// </summary>
	public static float GetMaxVelocity(float distance) {
		float GRAV = Physics.gravity.magnitude;
		float angle = Mathf.PI * 45 / 180;
		return (1 / Mathf.Cos(angle) * Mathf.Sqrt((0.5f * GRAV * Mathf.Pow(distance, 2)) / (distance * Mathf.Tan(angle))));
	}

	/// <summary>
	/// Reusable ray probe for one unit. It fixes direction, length and default mask at
	/// construction, and each prepareCollidersList call resets and refills the counts and hit_list.
	/// </summary>
	public class ColliderManager
	{
		/// <summary>
		/// Transform instance ID of the owning unit, used to drop the unit's own collider from
		/// results.
		/// </summary>
		private readonly int id;
		private readonly int mask; 
		public  Color color;
		public int enemy_count, friend_count, total_count;
		public bool enemy_base_hit;
		private readonly Vector2 direction;
		private readonly float distance;
		public readonly List<RaycastHit2D> hit_list;
		private CharacterController.Layers enemy_character, friend_character, enemy_base, friend_base;
		/// <summary>
		/// The character layer decides which side is enemy and which is friend. BEAR maps to the
		/// vampire side as enemy, and any other value is treated as the vampire side.
		/// </summary>
		public ColliderManager(int id, float distance, Vector2 direction, int mask, CharacterController.Layers character){
			this.id = id;
			this.direction = direction;
			this.distance = distance;
			this.mask = mask;
			hit_list = new List<RaycastHit2D>();
			color = Color.blue;

			if (character == CharacterController.Layers.BEAR)
            {
				enemy_character = CharacterController.Layers.VAMPIRE;
				friend_character = CharacterController.Layers.BEAR;
				enemy_base = CharacterController.Layers.VAMPIRE_BASE;
				friend_base = CharacterController.Layers.BEAR_BASE;
            }
            else
            {
				enemy_character = CharacterController.Layers.BEAR;
				friend_character = CharacterController.Layers.VAMPIRE;
				enemy_base = CharacterController.Layers.BEAR_BASE;
				friend_base = CharacterController.Layers.VAMPIRE_BASE;
			}
        }

		public void prepareCollidersList(float x, float y)
        {
			prepareCollidersList(x, y, mask);
        }

		public void prepareCollidersList(float x, float y, int layer_mask)
        {
			enemy_count = 0;
			friend_count = 0;
			enemy_base_hit = false;
			hit_list.Clear();
			
			Vector2 start = new Vector2(x, y);
			RaycastHit2D[] hits = Physics2D.RaycastAll (start, direction, distance, layer_mask);
			Debug.DrawLine (start, start + direction * distance, color);
			total_count = 0;
			foreach (RaycastHit2D hit in hits) {
				
				// BoxCollider2D hits are discarded before counting, so they never reach hit_list,
				// the counts or enemy_base_hit.
				if (hit.collider.GetType () == typeof(BoxCollider2D)){ continue;	}
				if (id == hit.collider.transform.GetInstanceID ()){ continue; }
				if (hit.collider.gameObject.layer == (int)enemy_base){ enemy_base_hit = true; }
				if (hit.collider.gameObject.layer == (int)friend_character){ friend_count++; }
				if (hit.collider.gameObject.layer == (int)enemy_character){ enemy_count++; }

				// Every remaining hit is kept, including neutral layers and the friendly base, so
				// total_count can exceed enemy_count plus friend_count.
				hit_list.Add (hit);
				total_count++;
			}
        }

		/// <summary>
		/// Narrows enemy counting to the one collider whose instance ID matches, so enemy_count is
		/// at most the number of hits on that collider. Box colliders are kept here, and
		/// friend_count and enemy_base_hit stay at their reset values.
		/// </summary>
		public void prepareCollidersList(float x, float y, int layer_mask, int instance_id)
        {
			enemy_count = 0;
			friend_count = 0;
			enemy_base_hit = false;
			hit_list.Clear();
			
			Vector2 start = new Vector2(x, y);
			RaycastHit2D[] hits = Physics2D.RaycastAll (start, direction, distance, layer_mask);
			Debug.DrawLine (start, start + direction * distance, color);
			total_count = 0;
			foreach (RaycastHit2D hit in hits) {
				
				if (id == hit.collider.transform.GetInstanceID ()){ continue; }
				if (hit.collider.gameObject.layer == (int)enemy_character && hit.collider.GetInstanceID() == instance_id){ enemy_count++; }

				hit_list.Add (hit);
				total_count++;
			}
        }

		/// <summary>
		/// Static variant seen from the vampire side: VAMPIRE hits count as friends and BEAR hits
		/// as enemies. The direction is ±x by the right flag, and the kept-hit total is returned.
		/// </summary>
		public static int prepareCollidersList(int id, float x, float y, bool right, float distance, int mask, List<RaycastHit2D> list, ref int enemy_count, ref int friend_count){
			enemy_count = 0;
			friend_count = 0;
			if (list == null) {
				list = new List<RaycastHit2D> ();
            }
			list.Clear ();
			
			Vector2 start = new Vector2(x, y);
			Vector2 direction = new Vector2(right?1:-1, 0);
			RaycastHit2D[] hits = Physics2D.RaycastAll (start, direction, distance, mask);
			Debug.DrawLine (start, start + direction * distance, Color.red);
			int total_count = 0;
			foreach (RaycastHit2D hit in hits) {
				
				// Box colliders are dropped except on the BEAR_BASE layer, so that base can still
				// be detected by its box collider.
				if (hit.collider.GetType () == typeof(BoxCollider2D) && hit.collider.gameObject.layer != (int)CharacterController.Layers.BEAR_BASE){
					continue;
				}
				
				if (id == hit.collider.transform.GetInstanceID ()){
					continue;
				}
				
				if (hit.collider.gameObject.layer == (int)CharacterController.Layers.VAMPIRE) {
					friend_count++;
				}
				if (hit.collider.gameObject.layer == (int)CharacterController.Layers.BEAR) {
					enemy_count++;
				}

				list.Add (hit);
				total_count++;
			}

			return total_count;
		} 
	}

	/// <summary>
	/// Writes text plus a newline to the persistent data folder, creating the folder if needed and
	/// replacing any existing file by deleting it first.
	/// </summary>
	public static void saveFile(string name, string data){

		string path = GetDirPath ();
		if (!Directory.Exists(path))
			Directory.CreateDirectory(path);
		
		FileInfo info = new FileInfo(path + name);
		string total = "Try save file[" + (path + name) + "] ";
		
		StreamWriter writer;
		if (!info.Exists) {
			total += "Create ";
			writer = info.CreateText ();
        } else {
			total += "Override ";
			info.Delete ();
			writer = info.CreateText ();
        }
		writer.WriteLine(data);
		writer.Close();
		Debug.Log(total);
	}
	
	public static void saveFile(string name, byte[] data){
		
		string path = GetDirPath ();
		if (!Directory.Exists(path))
			Directory.CreateDirectory(path);
		
		FileInfo info = new FileInfo(path + name);
		string total = "Try save file[" + (path + name) + "] ";
		
		StreamWriter writer;
		if (!info.Exists) {
			total += "Create ";
			writer = info.CreateText ();
		} else {
			total += "Override ";
			info.Delete ();
			writer = info.CreateText ();
		}
		// Raw bytes go straight to the underlying stream, bypassing the text writer's encoding, so
		// the file holds exactly the given bytes.
		writer.BaseStream.Write(data, 0, data.Length);
		writer.Close();
		Debug.Log(total);
	}

	/// <summary>
	/// Returns null when the file is absent, which LoadObject uses to detect a first run.
	/// </summary>
	public static string loadFile(string name){
		string path = GetDirPath () + name;
		string total = "Try load file:[" + path + "]";
		FileInfo info = new FileInfo(path);
		
		if (!info.Exists) {
			total += " File not found.";
			Debug.Log (total);
			return null;
		} 
		
		StreamReader reader = File.OpenText (path);
		string value = reader.ReadToEnd();
		reader.Close();
		Debug.Log (total + " Success...");
		
		return value;
	}
	
	public static bool deleteFile(string name){
		string path = GetDirPath () + name;
		Debug.Log("Delete file:[" + path + "]");
		FileInfo info = new FileInfo(path);
		if (!info.Exists) {
			return false;
		} 
		info.Delete ();
		return true;
	}

	public static string GetDirPath()
	{
		return Application.persistentDataPath + Path.DirectorySeparatorChar;
	}

	/// <summary>
	/// The path is relative to the process working directory, and the second StreamWriter argument
	/// appends rather than overwrites.
	/// </summary>
	public static void WriteString(string file_name, string data){
		string path = "Assets/Resources/" + file_name;
		StreamWriter writer = new StreamWriter(path, true);
		writer.WriteLine(data);
		writer.Close();
	}

	public static string ReadString(string file_name){
		string path = "Assets/Resources/" + file_name;

		StreamReader reader = new StreamReader(path);
		string value = reader.ReadToEnd();
		reader.Close();
		return value;
	}

	/// <summary>
	/// Formats {1, 2} as "|1|2|". A null or empty array gives "empty".
	/// </summary>
	public static string IntToArrayString(int[] array){
		string value = "|";
		if (array == null || array.Length == 0) {
			return "empty";
        }
		foreach(int v in array){
			value += v.ToString ();
			value += "|";
        }
		return value;
    }

	/// <summary>
	/// Takes the first count items, capped at the array length, so {1, 2, 3} with count 2 gives
	/// "[1|2]".
	/// </summary>
	public static string IntToArrayString(int[] array, int count){
		string value = "[";
		if (array == null || array.Length == 0) {
			return "empty";
		}
		if (count > array.Length) {
			count = array.Length;
		}
		for(int i = 0; i < count; i++){
			value += array[i].ToString ();
			if(i == (count-1)){
				value += "]";
				break;
			}
			value += "|";
		}
		return value;
	}

	/// <summary>
	/// Allocates a copy one longer on each call and swaps it into the ref. A null array becomes a
	/// one-item array.
	/// </summary>
	public static void addToArray(ref int[] array, int value){
		if (array == null || array.Length == 0) {
			array = new int[]{value};
        } else {
			int[] new_array = new int[array.Length + 1];
			for(int i = 0; i < array.Length; i++){
				new_array [i] = array [i];
			}
			new_array [array.Length] = value;
			array = new_array;
		}	
	}

	/// <summary>
	/// Returns second itself, not a copy, when first is null or empty. Otherwise second must be
	/// non-null.
	/// </summary>
	public static byte[] Combine(byte[] first, byte[] second){
		if (first != null && first.Length > 0) {
			byte[] bytes = new byte[first.Length + second.Length];
			System.Buffer.BlockCopy(first, 0, bytes, 0, first.Length);
			System.Buffer.BlockCopy(second, 0, bytes, first.Length, second.Length);
			return bytes;
		}
		return second;
    }

	/// <summary>
	/// Reads one hex digit as a value. "A3" at index 0 gives 10. An index at or past the end, or
	/// null data, gives 0.
	/// </summary>
	public static byte getHEX(string data, int index){
		if (data == null || index >= data.Length)
			return 0;
		
		string value = data.Substring (index, 1);
		return byte.Parse(value, NumberStyles.AllowHexSpecifier | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite);
	}

	/// <summary>
	/// Writes one hex digit, padding with '0' as needed. Data "1", index 3 and value 12 become
	/// "100C". Values above 15 are ignored because they would need two digits.
	/// </summary>
	public static void setHEX(ref string data, int index, byte value){
		if (index < 0 || value > 15)
			return;

		if (data == null) {
			data = "0";
		}

		while (data.Length <= index) {
			data = data + "0";
		}

		char[] value_ch = data.ToCharArray();
		string n_value = value.ToString ("X");
		value_ch [index] = n_value [0];
		data = new string (value_ch);
    }

	// 4 bytes integer if data is null or data not exist then return 0
	public static int getI(byte[] data, int index){
		if (data == null)
			return 0;

		if ((index*4)+4 > data.Length)
			return 0;
		return BitConverter.ToInt32 (data, index * 4);
	}

	/// <summary>
	/// Grows the array 4 bytes at a time until the slot fits, then overwrites it. For null data and
	/// index 2, the result is 12 bytes with the first 8 zeroed.
	/// </summary>
	public static void set(ref byte[] data, int index, int value){
		if (data == null) {
			data = new byte[4];
		}
		while(data.Length < (index * 4) + 4) {
			byte[] new_data = new byte[data.Length + 4];
			data.CopyTo( new_data, 0);
			data = new_data;
        }

		BitConverter.GetBytes(value).CopyTo (data, index * 4);
	}

	// 4 bytes float if data is null or data not exist then return 0
	public static float getF(byte[] data, int index){
		if (data == null)
			return 0f;
		
		if ((index * 4) + 4 > data.Length)
			return 0f;
		return BitConverter.ToSingle (data, index * 4);
	}

	/// <summary>
	/// Same slot layout as the int overload, so one array can mix ints and floats by index.
	/// </summary>
	public static void set(ref byte[] data, int index, float value){
		if (data == null) {
			data = new byte[4];
		}
		while(data.Length < (index * 4) + 4) {
			byte[] new_data = new byte[data.Length + 4];
			data.CopyTo( new_data, 0);
			data = new_data;
		}

		BitConverter.GetBytes(value).CopyTo (data, index * 4);
	}

	//Add format head
	public static void SetHeader(ref byte[] data, string str){
		byte[] bytes_string = Encoding.UTF8.GetBytes (str);
		byte[] bytes_string_size = BitConverter.GetBytes ((ushort)bytes_string.Length);
		byte[] bytes_total_size = BitConverter.GetBytes ((ushort)(4 + bytes_string.Length + data.Length));
		byte[] bytes = new byte[BitConverter.ToUInt16 (bytes_total_size, 0)];
		bytes_total_size.CopyTo (bytes, 0);
		bytes_string_size.CopyTo (bytes, 2);
		bytes_string.CopyTo (bytes, 4);
		data.CopyTo (bytes, 4 + bytes_string.Length);
		data = bytes;
	}

	//Get format head
	public static byte[] GetHeader(byte[] data, ref string head){
		ushort totalSize = BitConverter.ToUInt16 (data, 0 );
		ushort headSize = BitConverter.ToUInt16 (data, 2 );
		byte[] headBytes = new byte[headSize];
		Array.Copy( data, 4, headBytes, 0, headSize);
		head = Encoding.UTF8.GetString( headBytes );

		ushort remainSize = (ushort)(totalSize-4-headSize);
		byte[] bytes = new byte[remainSize];
		Array.Copy( data, 4+headSize, bytes, 0, remainSize);
		return bytes;
	}

	/// <summary>
	/// Prefixes a ushort length that counts its own 2 bytes, so 3 bytes of data become 5 bytes
	/// starting with 5.
	/// </summary>
	public static void SizeInfoAppend(ref byte[] data){
		ushort size = (ushort)(2+data.Length);
		byte[] sizeBytes = BitConverter.GetBytes(size);
		byte[] bytes = new byte[size];
		sizeBytes.CopyTo( bytes, 0 );
		data.CopyTo( bytes, 2 );
		data = bytes;
	}

	/// <summary>
	/// Drops the first 2 bytes without reading them, undoing SizeInfoAppend.
	/// </summary>
	public static void SizeInfoExtract(ref byte[] data){
		byte[] bytes = new byte[data.Length-2];
		Array.Copy( data, 2, bytes, 0, bytes.Length);
		data = bytes;
	}

	public static string ByteArrayToString(byte[] array)
	{
		if (array != null && array.Length > 0) {
			// Produces uppercase hex with no separators, so {0x0A, 0xFF} gives "0AFF". Null or
			// empty gives the text "null".
			return BitConverter.ToString(array).Replace("-", string.Empty);
		}
		return "null";
    }

	/// <summary>
	/// Lists the levels whose bits are set among bits 0 to 29. Mask 5 (binary 101) gives {1, 3}.
	/// The result is null when no bit is set.
	/// </summary>
	public static int[] GetLevels(int allowed_level){
		int[] levels = null;
		for(byte i = 0; i < 30; i++){
			if(getB(allowed_level, i))
				addToArray(ref levels, i+1);
		}
		return levels;
	}

	public static int GetLevelsCount(int allowed_level){
		int levels = 0;
		for(byte i = 0; i < 30; i++){
			if(getB(allowed_level, i))
				levels++;
		}
		return levels;
	}

	/// <summary>
	/// Level n maps to bit n−1, and levels of zero or below are always false.
	/// </summary>
	public static bool AbilityAtLevel(int data, int current_level){
		if (current_level > 0) {
			return Tools.getB (data, (byte)(current_level-1));
        }
		return false;
    }

	/// <summary>
	/// True when step current_step, counting from 0, is unlocked: fewer than current_step+1 unlock
	/// levels may exceed current_level. With mask 5 (levels 1 and 3) at level 2, step 0 is true and
	/// step 1 is false. At level 3, both are true.
	/// </summary>
	public static bool AccessibilityAtLevel(int allowed_level, int current_step, int current_level)
	{
		int[] levels = null;
		for (byte i = 0; i < 30; i++)
		{
			if (getB(allowed_level, i))
				addToArray(ref levels, i + 1);
		}
		if (levels == null)
		{
			return false;
		}
		if (current_step >= levels.Length)
		{
			return false;
		}
		
		int count = 0;
		foreach(int lv in levels){
			if (lv <= current_level)
				count++;
		}

		if(current_step < count){
			return true;
        }
		return false;
    }

	/// <summary>
	/// Counts unlock levels strictly below current_level. Mask 5 at level 3 gives 1, at level 4
	/// gives 2, and any level of 1 or less gives 0.
	/// </summary>
	public static int SetupAtLevel(int allowed_level, int current_level)
	{
		if (current_level <= 1)
		{
			return 0;
		}
		int[] levels = null;
		for (byte i = 0; i < 30; i++)
		{
			if (getB(allowed_level, i))
				addToArray(ref levels, i + 1);
		}
		if (levels == null)
		{
			return 0;
		}

		int count = 0;
		foreach (int lv in levels)
		{
			if (lv < current_level)
				count++;
		}
		return count;
	}

	//object serializer
	public static byte[] ObjectToByteArray(System.Object obj)
	{
		if(obj == null)
			return null;
		BinaryFormatter bf = new BinaryFormatter();
		MemoryStream ms = new MemoryStream();
		bf.Serialize(ms, obj);
		
		return ms.ToArray();
	}

	//Convert byte array to object
	public static System.Object ByteArrayToObject(byte[] arrBytes)
	{
		MemoryStream memStream = new MemoryStream();
		BinaryFormatter binForm = new BinaryFormatter();
		memStream.Write(arrBytes, 0, arrBytes.Length);
		memStream.Seek(0, SeekOrigin.Begin);

		System.Object obj =  binForm.Deserialize(memStream);

		return obj;
	}

	/// <summary>
	/// Packs r, g, b and a into one int in BitConverter's byte order. The int overload unpacks it
	/// back in the same order, so a round trip restores the color.
	/// </summary>
	public static int ConvertColor(Color32 color){
		byte[] bytes = new byte[]{
			color.r,
			color.g,
			color.b,
			color.a
		};
		return BitConverter.ToInt32 (bytes, 0);
    }

	public static Color32 ConvertColor(int color){
		byte[] rgba = BitConverter.GetBytes (color);
		return new Color32(rgba[0], rgba[1], rgba[2], rgba[3]);
	}

	/// <summary>
	/// JSONObject is the generic type parameter, and parsing uses Unity's JsonUtility.
	/// </summary>
	public static JSONObject CreateFromJSON<JSONObject>(string json_string){
		return JsonUtility.FromJson<JSONObject> (json_string);
	}

	public static string CreateJSON<JSONObject>(JSONObject obj){
		return JsonUtility.ToJson (obj);
	}

	/// <summary>
	/// On a missing file, creates a default instance with a parameterless constructor, saves its
	/// JSON so later loads find the file, and returns that instance.
	/// </summary>
	public static JSONObject LoadObject<JSONObject>(string json_file){
		string value = loadFile (json_file);
		if (value == null) {
			JSONObject obj = Activator.CreateInstance<JSONObject>();
			value = CreateJSON<JSONObject> (obj);
			saveFile (json_file, value);
			return obj;
		}
		return CreateFromJSON<JSONObject>(value);
	}

}
