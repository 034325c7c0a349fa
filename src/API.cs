/*
 * Declares an empty API class with no members.
 */
using UnityEngine;

public class API
{

}
