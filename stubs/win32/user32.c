/* Stand-in for the one user32 function the project calls (GetKeyState), built as libuser32.so:
   every key, Caps, Scroll and Num Lock included, reads as up and toggled off. */
short GetKeyState(int keyCode)
{
	return 0;
}
