/*
 * Switches a stage marker between four looks by toggling four assigned objects; each setter sets
 * all four, so the last call alone decides what shows.
 */
using UnityEngine;

public class QLBattleStageProgress : MonoBehaviour
{
	
	[SerializeField]
	GameObject 	_finished;
	[SerializeField]
	GameObject 	_notFinished;
	[SerializeField]
	GameObject 	_current;
	[SerializeField]
	GameObject 	_boss;
	
	public void SetFinished() 
	{
		_finished.SetActive(true);
		_notFinished.SetActive(false);
		_current.SetActive(false);
		_boss.SetActive(false);
	}
	
	public void SetNotFinished() 
	{
		_finished.SetActive(false);
		_notFinished.SetActive(true);
		_current.SetActive(false);
		_boss.SetActive(false);
	}
	
	public void SetCurrent() 
	{
		_finished.SetActive(false);
		// Unlike the other setters, this keeps the not-finished object shown together with the
		// current one.
		_notFinished.SetActive(true);
		_current.SetActive(true);
		_boss.SetActive(false);
	}
	
	public void SetBoss() 
	{
		_finished.SetActive(false);
		_notFinished.SetActive(false);
		_current.SetActive(false);
		_boss.SetActive(true);
	}
}
