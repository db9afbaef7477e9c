/*
 * Animates a climbable wall with a chain strip between a Top and a Bottom holder. Awake cancels
 * the wall's own scale on the chain and holder children and spreads the holders for tall walls. It
 * mirrors the holders toward the nearer Wall, and for a static wall it shows only the chain
 * sprites inside the holder band. Each frame, objects in contact are carried by Speed plus the
 * wall's own vertical motion. The chain sprites scroll in a loop. Both pause while the player is
 * just beyond the holder the wall moves toward.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpecialWallController : MonoBehaviour
{
	public float Speed;
	public SpriteRenderer[] ChainsList;
	public GameObject Chains;
	public SpriteRenderer Top;
	public SpriteRenderer Bottom;
	private const float _chainSpriteSize = 1.08f;
	private const float _holderSpriteHeight = 0.7f;
	/// <summary>
	/// Objects currently in collision contact, kept by OnCollisionEnter2D and OnCollisionExit2D and
	/// moved in Update.
	/// </summary>
	private List<GameObject> _objects;
	private Vector3 _lastPosition;
	private GameObject _player;

    void Awake()
    {
    	_player = FindObjectOfType<NinjaController>().gameObject;
    	_objects = new List<GameObject>();
    	_lastPosition = transform.position;
    	
    	// Dividing by the wall's local scale cancels the parent's stretch so chain and holder
    	// sprites keep their authored size.
    	Chains.transform.localScale = new Vector2(Chains.transform.localScale.x/transform.localScale.x, Chains.transform.localScale.y/transform.localScale.y);
    	Chains.transform.position = new Vector3(Chains.transform.position.x, (Top.transform.position.y+Bottom.transform.position.y)/2 + _chainSpriteSize, Chains.transform.position.z);
    
    	Top.transform.localScale = new Vector2(Top.transform.localScale.x/transform.localScale.x, Top.transform.localScale.y/transform.localScale.y);
    	Bottom.transform.localScale = new Vector2(Bottom.transform.localScale.x/transform.localScale.x, Bottom.transform.localScale.y/transform.localScale.y);
    
    	float addition = 0;

    	if(transform.localScale.y > 1)
    	{
    		// Holders move apart by half of 0.7 per extra unit of Y scale; a Y scale of 3 moves
    		// Top up and Bottom down by 0.7 each.
    		addition = (transform.localScale.y-1)*_holderSpriteHeight/2;
    	}

    	Top.transform.position = new Vector3 (Top.transform.position.x, Top.transform.position.y+addition, Top.transform.position.z);
    	Bottom.transform.position = new Vector3 (Bottom.transform.position.x, Bottom.transform.position.y-addition, Bottom.transform.position.z);
    
    	bool leftWall;
    	if(CheckDirection(out leftWall))
    	{
    		if(!leftWall)
    		{
    			Top.flipX = true;
    			Bottom.flipX = true;
    		}
    	}

    	if(Speed==0)
    	{
    		foreach(var item in ChainsList)
    		{
    			if (item.transform.position.y <= Top.transform.position.y+_chainSpriteSize)
		    	{
		    		if(item.transform.position.y >= Bottom.transform.position.y-_chainSpriteSize)
		    			item.enabled = true;
		    	}
    		}
    	}
    }

    void Start()
    {
    }

    void Update()
    {	
    	bool stop = false;

    	if(Speed>0)
		{
			// The wall pauses when the player stands within one unit of the leading holder and
			// past it, above Top when rising or below Bottom when falling.
			if ((Vector2.Distance(_player.transform.position, Top.transform.position) < 1 && _player.transform.position.y > Top.transform.position.y))
				stop = true;
		}
		else if(Speed<0)
		{
			if ((Vector2.Distance(_player.transform.position, Bottom.transform.position) < 1 && _player.transform.position.y < Bottom.transform.position.y))
				stop = true;
		}

    	if(Speed == 0 || (!stop && Speed!=0))
    	{
    		foreach(var item in _objects)
    		{
    			if(item!=null){
	    			// Adds the frame's scroll distance and the wall transform's own Y change since
	    			// last frame, so carried objects also follow the wall if it is moved.
	    			item.transform.position = new Vector3(item.transform.position.x, item.transform.position.y+Speed*Time.deltaTime + (transform.position.y-_lastPosition.y));
    			}
    		}
    	}

    	_lastPosition = transform.position;

    	if(!stop && Speed!=0)
    	{
    		foreach(var item in ChainsList)
    		{
    			item.transform.position = new Vector3(item.transform.position.x, item.transform.position.y+Speed*Time.deltaTime, item.transform.position.z);

    			if(Speed > 0)
				{
					if (item.transform.position.y > Top.transform.position.y+_chainSpriteSize)
	    			{
	    				// A chain passing one sprite size beyond Top jumps down by the full strip
	    				// length, for example 5 chains gives 5.4 units. It stays hidden until it
	    				// is back inside the band.
	    				item.transform.position = new Vector3(item.transform.position.x, item.transform.position.y - ChainsList.Length*_chainSpriteSize, item.transform.position.z);
	    				item.enabled = false;
	    			}
	    			else if (item.transform.position.y >= Bottom.transform.position.y-_chainSpriteSize)
	    				item.enabled = true;
				}

				if(Speed < 0)
				{
					if (item.transform.position.y < Bottom.transform.position.y-_chainSpriteSize)
	    			{
	    				item.transform.position = new Vector3(item.transform.position.x, item.transform.position.y + ChainsList.Length*_chainSpriteSize, item.transform.position.z);
	    				item.enabled = false;
	    			}
	    			else if (item.transform.position.y <= Top.transform.position.y+_chainSpriteSize)
	    				item.enabled = true;
				}
    		}
    	}
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
    	_objects.Add(collision.collider.gameObject);
    }

    void OnCollisionExit2D(Collision2D collision)
    {
    	_objects.Remove(collision.collider.gameObject);
    }

    /// <summary>
    /// Raycasts 50 units left and right against the Wall layer and returns false when either side
    /// misses. leftWall is set to false only when the left hit is farther than the right one.
    /// </summary>
    bool CheckDirection(out bool leftWall)
    {
    	leftWall = true;
    	RaycastHit2D hit;
    	float distL = 0, distR = 0;

    	hit = Physics2D.Raycast(transform.position, Vector2.left, 50, LayerMask.GetMask("Wall"));
 		if (hit.collider==null)
 			return false;
    	distL = hit.distance;

    	hit = Physics2D.Raycast(transform.position, Vector2.right, 50, LayerMask.GetMask("Wall"));
 		if (hit.collider==null)
 			return false;
    	distR = hit.distance;
    	
    	if (distL > distR)
    		leftWall = false;

    	return true;
    }
}
