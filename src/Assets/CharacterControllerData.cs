/*
 * Serializable snapshot of one character's state: name, position, rotation and scale, health and
 * speed, status, trigger, sequence and instance counters, color values, and two raw byte blobs for
 * animation and setup state. ToString turns part of it into a multi-line text dump.
 */
using System;
using UnityEngine;

namespace Assets
{

    [Serializable]
    public class CharacterControllerData
    {
        public string name;

        public float x;
        public float y;
        public float HP;
        public float SPEED;
        
        public int status;
        public int trigger;
        public int sequence_index;
        public int instance_id;

        public int sprite_color;
        public int current_color;
        
        public float angle_x;
        public float angle_y;
        public float angle_z;
        public float scale_x;
        public float scale_y;
        public float scale_z;
       
        public float color_timer;
        public float color_time;


        /// <summary>
        /// Opaque per-character blobs; state_setup holds whatever a controller's SetupState getter
        /// packed.
        /// </summary>
        public byte[] state_anim;
        public byte[] state_setup;
        
        /// <summary>
        /// Writes one bracketed line per field group. Colors, color timers and state_anim are left
        /// out, and status is printed as its CharacterController.STATUS name, not the raw int.
        /// </summary>
        public override string ToString()
        {
            string ret = name + "\n";
            ret +="Position["+x+","+y+"]\n";
            ret += "Angle["+angle_x+","+angle_y+","+angle_z+"]\n";
            ret += "Scale["+scale_x+","+scale_y+","+scale_z+"]\n";
            ret += "HP[" + HP +"]\n";
            ret += "SPEED[" + SPEED + "]\n";
            ret += "sequence_index[" + sequence_index + "]\n";
            ret += "trigger[" + trigger + "]\n";
            ret += "instance_id[" + instance_id + "]\n";
            ret += "Status[" + (CharacterController.STATUS)status + "]\n";
            ret += "state_setup[" + Tools.ByteArrayToString(state_setup) + "]\n";
            
            return ret;
        }

    }
}
